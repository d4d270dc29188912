/*
 * Turns an INode into an image source. It tries an embedded PNG chosen by resource name first,
 * then a shell icon looked up by file extension, then a default embedded icon. The parameter picks
 * the shell icon size through sizeMap, and Suffix is appended to every embedded resource name. The
 * shell icon cache is static, so every converter instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NLog;
using ObleTor.Clients.Windows.Ui.InteropServices.Shell32;
using ObleTor.Clients.Windows.Ui.Services;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Converters
{
    /// <summary>
    ///  Convert a node into an icon.
    /// </summary>
    public class NodeIconConverter : IValueConverter
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static RegisteredIconCache iconCache = new RegisteredIconCache();
        public enum Size { Small, Large, ExtraLarge, SysSmall, Jumbo }
        /// <summary>
        ///  Map external size to internal Shell32 size definitions.
        /// </summary>
        private IDictionary<Size, SHIL> sizeMap = new Dictionary<Size, SHIL>()
										  {
										      { Size.Small, SHIL.SHIL_SMALL },
										      { Size.Large, SHIL.SHIL_LARGE },
										      { Size.ExtraLarge, SHIL.SHIL_EXTRALARGE },
										      { Size.SysSmall, SHIL.SHIL_SYSSMALL },
										      { Size.Jumbo, SHIL.SHIL_JUMBO },
										  };
        /// <summary>
        /// Inserted between the resource name and ".png"; a null Suffix adds nothing.
        /// </summary>
        public string Suffix { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ( !(value is INode) )
            {
                return Binding.DoNothing;
            }

            // Parsed before the node is inspected, so an unparseable parameter throws even when an
            // embedded resource would have been used.
            var size = ConvertSize(parameter);

            var node = (INode)value;
            var iconResourceName = node.IconResourceName;
            // Later checks override earlier ones, so a node flagged both as a search node and as a
            // browse library gets icon_browse_library.
            if(node.IsSearchNode)
            {
            	iconResourceName = "icon_recent_range";
            }
            if(node.IsBrowseLibrariesGroup)
            {
            	iconResourceName = "BrowseLibrariesRoot";
            }
            if(node.IsBrowseLibrary)
            {
            	iconResourceName = "icon_browse_library";
            }

            if(iconResourceName != null)
            {
                var bitmapImage = GetBitmapFromResource(iconResourceName);
                // A name with no matching embedded resource falls through to the extension lookup
                // instead of failing.
                if(bitmapImage != null)
                {
                    logger.Debug("Loaded resource {0} which is {1}x{2} pixels and {3}x{4} dpi units at {5}x{6} dpi for {7}", iconResourceName, bitmapImage.PixelWidth, bitmapImage.PixelHeight, bitmapImage.Width, bitmapImage.Height, bitmapImage.DpiX, bitmapImage.DpiY, node);
                	return bitmapImage;
                }
            }

            var fileExtension = node.FileExtension;

            // Folders reach the shell cache even with a blank extension; other nodes with no
            // extension get the DefaultFile resource.
            if ( !String.IsNullOrWhiteSpace(fileExtension) || node.IsFolder )
            {
                var imageSource = iconCache.GetImageSource(fileExtension, sizeMap[size]);
                logger.Debug("Loaded icon for fileExtension {0} size {1} which is {2}x{3} dpi units for {4}", fileExtension, size, imageSource.Width, imageSource.Height, node);
                return imageSource;
            }

            // Returns null if no DefaultFile resource with the current Suffix is embedded.
            return GetBitmapFromResource("DefaultFile");
        }

        private BitmapImage GetBitmapFromResource(string iconResourceName)
        {
            // For example, the name DefaultFile with Suffix _16 gives
            // ObleTor.Clients.Windows.Ui.Images.NodeIcons.DefaultFile_16.png.
            var resourcePath = String.Format("ObleTor.Clients.Windows.Ui.Images.NodeIcons.{0}{1}.png", iconResourceName, Suffix);
            // Looks in the assembly of the runtime type, so a subclass defined in another assembly
            // searches that assembly.
            var stream = this.GetType().Assembly.GetManifestResourceStream(resourcePath);
            if (stream != null)
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
            return null;
        }

        /// <summary>
        /// Convert parameter to a Size enum member.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static Size ConvertSize(object parameter)
        {
            // A string must name a Size member exactly, for example "Jumbo"; Enum.Parse throws on
            // any other text.
            if (parameter is string)
            {
                return (Size)Enum.Parse(typeof(Size), (string)parameter);
            }

            // Default to "Large" size (32 pixels).
            if (parameter == null)
            {
                return Size.Large;
            }

            // Any parameter that is neither a string nor null goes through Convert.ChangeType,
            // which throws if it cannot produce a Size.
            return (Size)System.Convert.ChangeType(parameter, typeof(Size));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
