/*
 * Looks up a cover image for a positive integer reference: it queries a web service synchronously,
 * blocking the calling thread, reads the image URL from the response, and returns an Image whose
 * BitmapImage loads from that URL. Zero or negative ids and any failure along the way yield null;
 * ConvertBack returns null.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Controls;
using System.IO;
using System.Net;

namespace PelbeTro.Project
{
    public class RefToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int id = (int)value;

            if (id > 0)
            {
                Uri uri = null;

                try
                {
                    WebRequest webRequest = WebRequest.Create("http://www.covers.example/modules/embed/couvertures.cfm?action=get_url&ref=" +
                        id + "&taille=500&type=recto");
                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                    using (Stream stream = response.GetResponseStream())
                    {
                        using (TextReader textReader = new StreamReader(stream))
                        {
                            // The first line of the response is discarded; the second holds the
                            // URL, with tab pairs stripped. A response shorter than two lines
                            // leaves line null, and the resulting exception is swallowed below,
                            // giving null.
                            string line = textReader.ReadLine();
                            line = textReader.ReadLine();
                            line = line.Replace("\t\t", "");
                            uri = new Uri(line);
                        }
                    }

                    response.Close();

                    if (uri != null)
                    {
                        Image image = new Image();
                        image.Source = new BitmapImage(uri);
                        return image;
                    }
                }
                catch (Exception) { }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
