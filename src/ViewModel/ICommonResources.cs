/*
 * Supplies shared UI images: fixed import, area, line and device icons, plus icons loaded from a
 * resource file at a requested size.
 */
using System.Windows.Media;

namespace Ixmebex.KnxPanel.ViewModel
{
    public interface ICommonResources
    {
        ImageSource ImportIcon { get; }
        ImageSource AreaIcon { get; }
        ImageSource LineIcon { get; }
        ImageSource DeviceIcon { get; }
        ImageSource GetIconFromResourceFile(string resourceFileName, int size);
    }
}
