// Stand-in for the SkiaSharp.Views.Forms package: the canvas view the stats pages draw their charts on.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// Paints offscreen, one canvas pixel per layout unit: whenever the view gets a size and on
    /// every InvalidateSurface it creates a SkiaSharp surface of CanvasSize and raises
    /// PaintSurface on it, as the platform does when it redraws. Without a size there is nothing
    /// to paint.
    /// </summary>
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize => Width > 0 && Height > 0 ? new SKSize((float)Width, (float)Height) : SKSize.Empty;

        public void InvalidateSurface()
        {
            var size = CanvasSize;
            if (size.IsEmpty)
            {
                return;
            }

            var info = new SKImageInfo((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
