// Stand-in of the CAD program's NativeBridge assembly: only the members the Eagle importer uses.
// The real bridge wraps the program's native window and geometry types.
namespace NativeBridge
{
    /// <summary>
    /// A native window of the program; the importer shows its status text in it.
    /// </summary>
    public class CMWnd
    {
        public string Text { get; private set; }

        public void SetWindowText(string text)
        {
            Text = text;
        }
    }

    /// <summary>
    /// A point; valid is false for "no point".
    /// </summary>
    public class Point
    {
        public readonly double x, y;
        public readonly bool valid;

        public Point(double x, double y, bool valid)
        {
            this.x = x;
            this.y = y;
            this.valid = valid;
        }
    }

    /// <summary>
    /// A rectangle; valid is false for "no rectangle".
    /// </summary>
    public class Rect
    {
        public readonly double left, right, top, bottom;
        public readonly bool valid;

        public Rect(double left, double right, double top, double bottom, bool valid)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
            this.valid = valid;
        }
    }
}
