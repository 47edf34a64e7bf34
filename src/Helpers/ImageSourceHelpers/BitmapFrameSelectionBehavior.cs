using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.UiKit.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NorveVia.Pure.RestoreTool.Visuals.Helpers.ImageSourceHelpers;

/// <summary>
/// Attached behavior for an Image: it picks the decoder frame closest to DesiredIconSize and shows
/// that frame at the current DPI.
/// </summary>
public class BitmapFrameSelectionBehavior : DependencyObject
{
    public static readonly DependencyProperty DesiredIconSizeProperty =
        DependencyProperty.RegisterAttached("DesiredIconSize", typeof(uint), typeof(BitmapFrameSelectionBehavior),
        new PropertyMetadata(OnDesiredIconSizeChanged));

    public static readonly DependencyProperty IconSourceProperty =
        DependencyProperty.RegisterAttached("IconSource", typeof(ImageSource), typeof(BitmapFrameSelectionBehavior),
        new PropertyMetadata(OnIconSourceChanged));

    public static uint GetDesiredIconSize(DependencyObject obj)
    {
        return (uint)obj.GetValue(DesiredIconSizeProperty);
    }

    public static void SetDesiredIconSize(DependencyObject obj, uint value)
    {
        obj.SetValue(DesiredIconSizeProperty, value);
    }

    private static void OnDesiredIconSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        SetIconSource(d);
    }

    public static ImageSource GetIconSource(DependencyObject obj)
    {
        return (ImageSource)obj.GetValue(IconSourceProperty);
    }

    public static void SetIconSource(DependencyObject obj, ImageSource value)
    {
        obj.SetValue(IconSourceProperty, value);
    }

    private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        SetIconSource(d);
    }

    private static void SetIconSource(DependencyObject obj)
    {
        if (obj is not Image wpfImageControl)
        {
            return;
        }

        // The value of [DesiredIconSizeProperty] in this case by default has nothing to do
        // with the size of the [Image.Height], [Image.Width] or [Image.Source] properties.
        // The [BitmapFrameSelectionBehavior] allows you to automatically compose a frame with the
        // desired size from an icon with multiple frames. For this, the frame with the desired
        // size from the icon should be selected and assigned to the [Image.Source] property.
        // It’s need to consider the application DPI by translating DP to DPI,
        // since the [Image.Source] property needs specific frame size in pixels.
        uint desiredIconSize = GetDesiredIconSize(wpfImageControl);
        // Zero means no size was requested, so the Source set elsewhere stays unchanged.
        if (desiredIconSize == 0)
        {
            return;
        }

        // Only decoded frames expose sibling frames; other image sources are left as they are.
        if (GetIconSource(wpfImageControl) is not BitmapFrame wpfImageControlFrame
            || wpfImageControlFrame.Decoder == null)
        {
            return;
        }

        // Example: size 16 at 150% scaling gives a 24-pixel target in each direction.
        double targetWidthInPixels = wpfImageControl.TranslateToDefaultDpiX(desiredIconSize);
        double targetHeightInPixels = wpfImageControl.TranslateToDefaultDpiY(desiredIconSize);

        // Orders by summed width and height distance from the target; on a tie, the smaller frame
        // wins, so a 24 target picks 16x16 over a 32x32 equally far away.
        var selectedBitmapFrame = wpfImageControlFrame.Decoder.Frames
            .OrderBy(f => Math.Abs(f.PixelHeight - targetHeightInPixels) + Math.Abs(f.PixelWidth - targetWidthInPixels)).ThenBy(f => f.PixelHeight + f.PixelWidth)
            .FirstOrDefault();

        if (selectedBitmapFrame == null)
        {
            return;
        }

        double dpiX = wpfImageControl.GetCurrentDpiX();
        double dpiY = wpfImageControl.GetCurrentDpiY();

        // This is width times bits per pixel, which is eight times the byte stride, so the buffer
        // is oversized and the stride is passed as is.
        var int32PixelStride = selectedBitmapFrame.PixelWidth * selectedBitmapFrame.Format.BitsPerPixel;
        byte[] pixels = new byte[int32PixelStride * selectedBitmapFrame.PixelHeight];
        selectedBitmapFrame.CopyPixels(pixels, int32PixelStride, 0);

        // Snapping is turned off so that the pixel-exact frame is drawn without snapping
        // adjustments.
        wpfImageControl.SnapsToDevicePixels = false;
        // Format and palette come from the bound frame, not the selected one, so all frames are
        // expected to share them.
        wpfImageControl.Source = BitmapSource.Create(
            selectedBitmapFrame.PixelWidth,
            selectedBitmapFrame.PixelHeight,
            dpiX,
            dpiY,
            wpfImageControlFrame.Format,
            wpfImageControlFrame.Palette,
            pixels,
            int32PixelStride);
    }
}
