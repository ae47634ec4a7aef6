/*
 * Callback type that passes a form window state along with two WPF points, min and max.
 */
using Point = System.Windows.Point;
using twitterAPforSV.Model;

namespace twitterAPforSV.Control
{
    public delegate void ChangeUIWindowStatus(System.Windows.Forms.FormWindowState state, Point min, Point max);
}
