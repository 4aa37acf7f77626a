/*
 * Maps a symbol's normalised X and Y onto canvas pixels, with (0,0) at the canvas centre, X
 * growing right and Y growing up. It subtracts half the symbol size so the symbol is centred on
 * the point. UpdateSymbol copies display state and the computed position from one IDisplaySymbol
 * to another. AddSymbolToCanvas places a control on a Canvas and binds its opacity, and optionally
 * its z-order, to the model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dravonix.Model
{
    public static class DisplaySymbol
    {

        /// <summary>
        /// Updates the red/green/yellow symbol
        /// </summary>
        public static void UpdateSymbol(IDisplaySymbol toUpdate, 
            IDisplaySymbol from,
            double canvasWidth, double canvasHeight, double size)
        {
            toUpdate.ZOrder = from.ZOrder;
            toUpdate.Visibility = from.Visibility;
            toUpdate.Opacity = from.Opacity;

            double width = canvasWidth;
            double height = canvasHeight;
            double radx = width / 2;
            double rady = height / 2;
            double symWidth = 40;
            // Centring uses the fixed symbol width of 40. For example, on a 400x300 canvas with
            // X=0.5 and Y=0.5, left is 200+100-20=280 and top is 150-75-20=55.
            double left = radx + from.X * radx  - (symWidth * 0.5);
            double top = rady - from.Y * rady  - (symWidth * 0.5);
            
            // The pixel result is written into toUpdate's own X and Y, so toUpdate then holds
            // pixels while from keeps normalised values.
            toUpdate.X = left;
            toUpdate.Y = top;
        }

        public static void AddSymbolToCanvas(IDisplaySymbol model, UserControl symbol, Canvas canvas,
            double size, bool bindZOrder)
        {
            symbol.DataContext = model;
            AddSymbolToCanvas(model, symbol, canvas, size, size, bindZOrder);
        }

        public static void AddSymbolToCanvas(IDisplaySymbol symbol, UserControl ctrl, Canvas target,
            double symbolWidth, double symbolHeight,
            bool bindZOrder)
        {
            // ActualWidth and ActualHeight are 0 before the canvas has been laid out, and every
            // symbol added then is placed around (0,0).
            double canvasWidth = target.ActualWidth;
            double canvasHeight = target.ActualHeight;

            double width = canvasWidth;
            double height = canvasHeight;
            double radx = width / 2;
            double rady = height / 2;
            double left = radx + symbol.X * radx - (symbolWidth * 0.5);
            double top = rady - symbol.Y * rady - (symbolHeight * 0.5);

            Canvas.SetLeft(ctrl, left);
            Canvas.SetTop(ctrl, top);

            // Opacity is bound on every call, while z-order is bound only when requested.
            if (bindZOrder)
            {
                Binding zOrder = new Binding("ZOrder");
                zOrder.Source = symbol;
                ctrl.SetBinding(Panel.ZIndexProperty, zOrder);
            }

            Binding opacity = new Binding("Opacity");
            opacity.Source = symbol;
            ctrl.SetBinding(UserControl.OpacityProperty, opacity);

            ctrl.Width = symbolWidth;
            ctrl.Height = symbolHeight;
            target.Children.Add(ctrl);
        }
    }
}
