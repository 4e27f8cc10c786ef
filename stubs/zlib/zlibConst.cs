// Stand-in for the zlib.NET library: only the members that the installer calls.
namespace zlib
{
    public static class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
    }
}
