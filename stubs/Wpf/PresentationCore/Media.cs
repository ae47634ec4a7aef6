// Stand-in for part of the WPF assembly PresentationCore, which Mono does not have. It lets the
// tests run the program's code below the windows under Mono: only the members that code touches
// there, doing no rendering. Windows loads the real assembly.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color { A = 255, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Black => Color.FromRgb(0, 0, 0);
        public static Color Gray => Color.FromRgb(0x80, 0x80, 0x80);
        public static Color Yellow => Color.FromRgb(0xff, 0xff, 0x00);
        public static Color Pink => Color.FromRgb(0xff, 0xc0, 0xcb);
    }

    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
