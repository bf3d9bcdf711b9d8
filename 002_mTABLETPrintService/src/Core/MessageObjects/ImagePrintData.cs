/*
 * Carries an image print request: the image as Base64 text plus user, patient, comment and target
 * printer name. GenerateImage decodes the text to bytes and loads an Image from them through a
 * memory stream.
 */
using System;
using System.Drawing;
using System.IO;
using mTABLET_Print_Service.Extensions;
using Garridor.Api.Core.Data;
using Garridor.Api.Core.Identity;

namespace mTABLET_Print_Service.Core.MessageObjects
{
    public class ImagePrintData
    {
        public string FileData { get; set; }

        public ApplicationUser User { get; set; }
        public Patient Patient { get; set; }
        public MeasurementComment Comment { get; set; }
        public string PrinterName { get; set; }
        
        public Image GenerateImage()
        {
            Image img = Image.FromStream(new MemoryStream(Convert.FromBase64String(FileData)), true);
            return img;
        }
    }
}
