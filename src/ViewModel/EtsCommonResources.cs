/*
 * Supplies WPF images either from the ETS resource set or from image files embedded in this
 * assembly under a folder given at construction.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Knx.Ets.Common.Resources;
using Knx.Ets.Common.Resources.Enumerations;

namespace Ixmebex.KnxPanel.ViewModel
{
    internal sealed class EtsCommonResources : ICommonResources
    {
        private readonly IEtsResources _resources;

        private readonly string _nonEtsResourceBase;


        public EtsCommonResources(IEtsResources resources, string nonEtsResourceBase)
        {
            _resources = resources;
            _nonEtsResourceBase = nonEtsResourceBase;
        }


        public ImageSource GetIconFromResourceFile(string resourceFileName, int size)
        {
            if (_nonEtsResourceBase == null)
                return null;

            var b = new BitmapImage();
            b.BeginInit();
            b.DecodePixelHeight = size;
            // OnLoad decodes the whole image at EndInit, and IgnoreImageCache bypasses any cached
            // decode, so each call yields a fresh bitmap scaled to the given height.
            b.CacheOption = BitmapCacheOption.OnLoad;
            b.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            b.UriSource = new Uri($"pack://application:,,,/{typeof(EtsCommonResources).Assembly.GetName().Name};component/{_nonEtsResourceBase}/{resourceFileName}", UriKind.RelativeOrAbsolute);
            b.EndInit();
            // A frozen image is immutable and can be shared across threads.
            if (b.CanFreeze)
                b.Freeze();
            return b;
        }

        public ImageSource AreaIcon => _resources.GetImage(EtsImageResource.IxmebexArea16);
        public ImageSource LineIcon => _resources.GetImage(EtsImageResource.IxmebexLine16);
        public ImageSource ImportIcon => _resources.GetImage(EtsImageResource.ImportIcon16);

        public ImageSource DeviceIcon => _resources.GetImage(EtsImageResource.Device16);
    }
}
