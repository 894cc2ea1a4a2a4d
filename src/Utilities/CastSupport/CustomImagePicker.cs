/*
 * Chooses which artwork the Cast framework shows for a media item, based on the requested image
 * type.
 */
using Android.Gms.Cast;
using Android.Gms.Cast.Framework.Media;
using Android.Gms.Common.Images;
using Android.Runtime;

namespace Put.Io.Client.Android.Code.Classes.Utilities.CastSupport
{
    [Register("putio.client.android.CustomImagePicker")]
    public class CustomImagePicker : ImagePicker
    {
        public override WebImage OnPickImage(MediaMetadata mediaMetadata, ImageHints hints)
        {
            // With two or more images, types 1 and 2 get the first image and every other type gets
            // the second; a single image serves all types, and no images gives null.
            if (mediaMetadata.Images.Count >= 2)
            {
                switch (hints.Type)
                {
                    case 1:
                    case 2:
                        return mediaMetadata.Images[0];
                    default:
                        return mediaMetadata.Images[1];
                }
            }

            return mediaMetadata.Images.Count == 1 ? mediaMetadata.Images[0] : null;
        }
    }
}
