/*
 * Draws an overlay guide onto a panel: nothing, a centered crosshair glyph, or a grid of lines
 * sized from the reference control's rendered size. RedrawPreviewGrid clears the panel, maps the
 * color setting to a stock brush, then dispatches on the grid type. Grid lines split the largest
 * square centered in the reference control into equal cells. Because positions come from
 * RenderSize, which is zero before layout, the grid reflects the size at the moment of the call
 * and has to be redrawn when that size changes.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public static class PreviewGridDrawer
    {
        /// <summary>
        /// Redraws the preview grid according to current settings.
        /// </summary>
        public static void RedrawPreviewGrid(Panel previewPanel, UIElement referenceControl, PreviewGridType gridType, PreviewGridColor gridColor)
        {
            // Clearing happens before the switch, so None leaves an empty panel, and an unknown
            // type throws only after the panel is already emptied.
            previewPanel.Children.Clear();

            // The brush is resolved before the switch, so an unknown color throws even when the
            // grid type is None.
            var gridColorBrush = GridColorBrush(gridColor);
            switch (gridType)
            {
                case PreviewGridType.None:
                    return;
                case PreviewGridType.Center:
                    DrawCenterMarker(previewPanel, gridColorBrush);
                    break;
                case PreviewGridType.X2:
                    DrawPreviewGrid(previewPanel, referenceControl, 2, gridColorBrush);
                    break;
                case PreviewGridType.X3:
                    DrawPreviewGrid(previewPanel, referenceControl, 3, gridColorBrush);
                    break;
                case PreviewGridType.X4:
                    DrawPreviewGrid(previewPanel, referenceControl, 4, gridColorBrush);
                    break;
                case PreviewGridType.X8:
                    DrawPreviewGrid(previewPanel, referenceControl, 8, gridColorBrush);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static SolidColorBrush GridColorBrush(PreviewGridColor gridColor)
        {
            switch (gridColor)
            {
                case PreviewGridColor.Red:
                    // Stock Brushes instances are shared and frozen, so no new brush is created
                    // per redraw.
                    return Brushes.Red;
                case PreviewGridColor.Green:
                    return Brushes.Green;
                case PreviewGridColor.Blue:
                    return Brushes.Blue;
                case PreviewGridColor.Black:
                    return Brushes.Black;
                case PreviewGridColor.White:
                    return Brushes.White;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void DrawCenterMarker(Panel previewPanel, Brush color)
        {
            var textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "⌖",
                FontSize = 128,
                Foreground = color,
            };
            previewPanel.Children.Add(textBlock);
        }

        private static void DrawPreviewGrid(Panel previewGrid, UIElement referenceControl, int cellsCount, Brush color)
        {
            var referenceWidth = referenceControl.RenderSize.Width;
            var referenceHeight = referenceControl.RenderSize.Height;
            // margin centers the square horizontally when the control is wider, and verticalOffset
            // centers it vertically when taller. For 1000x600 and 3 cells: margin 200, offset 0,
            // cellSize 200, so vertical lines fall at x=400 and 600 and horizontal lines at y=200
            // and 400.
            var margin = referenceWidth > referenceHeight
                ? (referenceWidth - referenceHeight) / 2
                : 0;
            var verticalOffset = referenceHeight > referenceWidth
                ? (referenceHeight - referenceWidth) / 2
                : 0;

            // N cells need only N-1 interior lines; the square's outer edges are not drawn.
            var linesCount = cellsCount - 1;

            var cellSize = Math.Min(referenceWidth, referenceHeight) / cellsCount;

            // Horizontal lines span the full control width and vertical lines the full height, so
            // lines extend past the centered square.
            for (var i = 1; i <= linesCount; i++)
            {
                var horizontalLine = new Line
                {
                    X1 = 0,
                    X2 = referenceWidth,
                    Y1 = verticalOffset + cellSize * i,
                    Y2 = verticalOffset + cellSize * i,
                    Stroke = color,
                    StrokeThickness = 2
                };
                var verticalLine = new Line
                {
                    X1 = margin + cellSize * i,
                    X2 = margin + cellSize * i,
                    Y1 = 0,
                    Y2 = referenceHeight,
                    Stroke = color,
                    StrokeThickness = 2
                };
                previewGrid.Children.Add(horizontalLine);
                previewGrid.Children.Add(verticalLine);
            }
        }
    }
}
