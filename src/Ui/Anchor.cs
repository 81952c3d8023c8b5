/*
 * The corners, edges and middle of a parent rect that Widgets.Point turns into an anchor and pivot.
 */
namespace RuneChartUI.Ui
{
    internal enum Anchor { TopLeft, TopRight, TopCenter, BottomLeft, BottomRight, BottomCenter, Left, Right, Center }
}
