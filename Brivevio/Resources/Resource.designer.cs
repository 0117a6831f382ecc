namespace Brivevio
{
    /// <summary>
    /// Ids of the Android resources under Resources/ that the code names.
    /// </summary>
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }
    }
}
