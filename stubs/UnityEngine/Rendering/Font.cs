// Stand-in for UnityEngine.Font: a named asset (text is not rasterised). A missing font is a blank one named after its path.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
