/*
 * Wraps one child view so it can be pinch-zoomed, panned while zoomed in, and reset by a double
 * tap. Zoom is anchored at the child's top-left corner, and the child is shifted with
 * TranslationX/Y instead. xOffset and yOffset hold the translation at a gesture's start or end,
 * currentScale the live zoom, and startScale the zoom when the pinch began. A pinch start raises
 * _isZooming and only a pan start clears it, so pan updates are ignored until a new pan begins.
 */
using System;
using Acquisition.Helpers;
using Xamarin.Forms;

namespace Acquisition.Controls
{
    public class PinchToZoomContainer : ContentView
    {
        private double xOffset = 0; 
        private double yOffset = 0; 
        private double currentScale = 1;
        private double startScale = 1;
        private bool _isZooming = false;
        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2
            }; 

            tapGestureRecognizer.Tapped += OnTapped;
            var panGesture = new PanGestureRecognizer(); 
            panGesture.PanUpdated += OnPanUpdated; 

            GestureRecognizers.Add(pinchGesture); 
            GestureRecognizers.Add(tapGestureRecognizer); 
            GestureRecognizers.Add(panGesture); 
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e) { 
            // Panning only works once zoomed in past scale 1.
            if (currentScale <= 1) 
                return;
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _isZooming = false;                    
                    // Keep the current translation, because TotalX/TotalY count from the pan start
                    // and are added to it.
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
                case GestureStatus.Running: 
                    if (_isZooming)
                        return;
                    var calcX = xOffset + e.TotalX; 
                    var calcY = yOffset + e.TotalY;
                    // Parent must be a View, since its size sets the pan limit. For content 300
                    // wide at scale 2 in a 300-wide parent, the X limits passed to Clamp are -300
                    // and 0.
                    var parent = (View)Parent; 
                    Content.TranslationX = calcX.Clamp(-(Content.Width * currentScale) + parent.Width, 0);                    
                    Content.TranslationY = calcY.Clamp(-(Content.Height * currentScale) + parent.Height, 0);                  
                    break; 
                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            } 
        }

        private void OnTapped(object sender, EventArgs e)
        {           
            // Double tap puts the zoom back to 1, clears offsets and translation, and resets the
            // anchor to the top-left.
            startScale = 1;
            currentScale = 1;
            xOffset = 0;
            yOffset = 0;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
            Content.TranslationX = 0;
            Content.TranslationY = 0;
            Content.Scale = 1;
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                //To apply zoom, define origin first, or default Origin (0, 0) used.
                _isZooming = true;
                startScale = Content.Scale; 
                Content.AnchorX = 0; 
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {                
                //we need relative scaling
                var lastScale = currentScale;
                // e.Scale is the change since the last update, so with startScale 2 and e.Scale
                // 1.05 the zoom grows by 0.1. The result is then floored at 1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);               
                // When nothing changed, as when pinching in while already at 1, the view is left
                // untouched.
                if (Math.Abs(lastScale - currentScale) < double.Epsilon)
                    return;
                // Map the pinch origin, which is given relative to this container, onto the child,
                // using its position, stored offset and starting zoom.
                var relativeOriginX = (Content.X + xOffset) / Width;
                var renderedX = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - relativeOriginX) * renderedX;
                var relativeOriginY = (Content.Y + yOffset) / Height;
                var renderedY = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - relativeOriginY) * renderedY;                
                // Move the child left and up by the origin's share of the size added since the
                // pinch started, which offsets the top-left anchor.
                var calcTransX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                var calcTransY = yOffset - (originY * Content.Height) * (currentScale - startScale);
                Content.TranslationX = calcTransX.Clamp(-Content.Width * (currentScale - 1),0);
                Content.TranslationY = calcTransY.Clamp(-Content.Height * (currentScale - 1), 0);
                Content.Scale = currentScale; 
            }
            if (e.Status == GestureStatus.Completed)
            {
                // Store the final translation so the next pan or pinch starts from it.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            } 
        } 
    }
}
