/*
 * A subclass of ImageResource whose CreateLT factory follows Create but builds an ImageResourceLT.
 * Its DoLoadImage override passes straight to the base loader, so images load the same way.
 */
using System.Windows.Media.Imaging;
using PelbeTro.Utilities;
using Leadtools;
using Leadtools.Codecs;
using PelbeTro.Utilities.ResourceManager;

namespace PelbeTro.Photos
{
    #region ImageResourceLT

    public class ImageResourceLT : ImageResource
    {

        #region - constructor -

        /// <summary>
        /// Because this is protected, outside code gets instances through CreateLT or a subclass.
        /// </summary>
        protected ImageResourceLT(string uriSource)
            : base(uriSource)
        {
        }
        #endregion - constructor - //

        #region - static methods -

        public static ImageResource CreateLT(string uriSource)
        {
            // A cached entry for the URI is returned as it is, even when it is a plain
            // ImageResource rather than an ImageResourceLT.
            ImageResource ir = ResourceManager.Current.Find(uriSource) as ImageResource;
            if (ir == null)
            {
                ir = new ImageResourceLT(uriSource);
                ResourceManager.Current.AddResource(ir);
            }
            return ir;
        }
        #endregion - static methods - //

        #region - public methods -


        protected override BitmapSource DoLoadImage()
        {
            return base.DoLoadImage();
        }
        #endregion - public methods - //
    }
    #endregion - ImageResourceLT - //
}
