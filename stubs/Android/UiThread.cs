// Part of the device stand-in: Android's main (UI) thread, one thread running posted work in
// order; it also knows when the app has gone quiet, so the screen can be shown.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _fila = new BlockingCollection<Action>();
        readonly Stopwatch _desdeAtividade = Stopwatch.StartNew();
        int _operacoes;
        int _ocupado;

        public Thread Thread { get; }

        public UiThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var acao in _fila.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _ocupado, 1);
                try
                {
                    acao();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("E/AndroidRuntime: " + e);
                }
                Interlocked.Exchange(ref _ocupado, 0);
                Toque();
            }
        }

        void Toque()
        {
            lock (_desdeAtividade) _desdeAtividade.Restart();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Toque();
            _fila.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
                d(state);
            else
                Invoke(() => d(state));
        }

        /// <summary>
        /// Async void handlers and web view loads count as work in flight.
        /// </summary>
        public override void OperationStarted() { Interlocked.Increment(ref _operacoes); Toque(); }

        public override void OperationCompleted() { Interlocked.Decrement(ref _operacoes); Toque(); }

        public override SynchronizationContext CreateCopy() { return this; }

        public T Invoke<T>(Func<T> funcao)
        {
            var resultado = new TaskCompletionSource<T>();
            _fila.Add(() =>
            {
                try { resultado.SetResult(funcao()); }
                catch (Exception e) { resultado.SetException(e); }
            });
            return resultado.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action acao)
        {
            Invoke(() => { acao(); return 0; });
        }

        /// <summary>
        /// Waits until nothing is queued or running (work waiting on an open alert aside) for a
        /// short while, or until the time limit.
        /// </summary>
        public void EsperaQuieto(Func<bool> alertaAberto, int limiteMs = 15000)
        {
            var total = Stopwatch.StartNew();
            while (total.ElapsedMilliseconds < limiteMs)
            {
                System.Threading.Thread.Sleep(20);
                long quieto;
                lock (_desdeAtividade) quieto = _desdeAtividade.ElapsedMilliseconds;
                bool parado = _fila.Count == 0 && _ocupado == 0 && (_operacoes <= 0 || alertaAberto());
                if (parado && quieto >= 150)
                    return;
            }
        }
    }
}
