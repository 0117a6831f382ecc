// Stand-in for Android's launcher, compiled into the app: starts MainActivity on the device
// stand-in, as a tap on the app's icon (no arguments) or on a notification (key=value extras).
static class Launcher
{
    static void Main(string[] args)
    {
        StandIn.Phone.Run<Brivevio.MainActivity>(args);
    }
}
