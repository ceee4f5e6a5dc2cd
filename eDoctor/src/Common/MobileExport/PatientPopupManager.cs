/*
 * Turns each exported patient into a JPEG image of the PatientPopup window. For each patient the
 * window is built and shown, then captured through GetJpgImage at scale 1.0 and quality 100. The
 * image is written to Patient-<AMKA>.jpg in the current working directory, and then the window is
 * closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace eDoctor.Common.MobileExport
{
    public class PatientPopupManager
    {
        public static void CreatePatientImagesFromExport(PatientsExport _patientsFile)
        {
            foreach (PatientDataExport data in _patientsFile.patients )
            {
                PatientPopup pop = new PatientPopup(data);
                // Shown before capture so that WPF lays the window out and gives it a RenderSize
                // to measure.
                pop.Show();
                byte[] imageData = null;
                imageData = GetJpgImage(pop, 1.0, 100);
                // FileMode.Create overwrites any existing image for the same AMKA.
                FileStream objfilestream = new FileStream("Patient-"+data.AMKA+".jpg", FileMode.Create);
                foreach (byte b in imageData) objfilestream.WriteByte(b);
                objfilestream.Close();
                pop.Close();
            }
        }

        public static Byte[] GetJpgImage(UIElement source, double scale, int quality)
        {
            Byte[] returnResult = null;
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            double renderHeight = actualHeight * scale;
            double renderWidth = actualWidth * scale;

            // The bitmap size is RenderSize times scale, truncated to whole pixels at 96 DPI; a
            // 400 by 300 element at scale 0.5 gives a 200 by 150 image.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((Int32)renderWidth, (Int32)renderHeight, 96, 96, PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(source);

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            using (drawingContext)
            {
                // The rectangle is drawn at the element's unscaled size, and the pushed transform
                // scales it to fit the bitmap.
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(actualWidth, actualHeight)));
            }
            renderTarget.Render(drawingVisual);

            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
            jpgEncoder.QualityLevel = quality;
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            using (System.IO.MemoryStream outputStream = new System.IO.MemoryStream())
            {
                jpgEncoder.Save(outputStream);
                returnResult = outputStream.ToArray();
            }

            return returnResult;
        }
    }
}
