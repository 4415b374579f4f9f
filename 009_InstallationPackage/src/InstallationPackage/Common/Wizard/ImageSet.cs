using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// A list of images of one size, picked by index.
    /// </summary>
    public class ImageSet : Component
    {
        private readonly List<Image> _images = new List<Image>();
        private Size _imageSize = new Size(16, 16);

        public ImageSet(IContainer container)
        {
            container.Add(this);
        }

        public Size ImageSize
        {
            get { return _imageSize; }
            set { _imageSize = value; }
        }

        public List<Image> Images { get { return _images; } }

        public Image this[int index] { get { return _images[index]; } }
    }
}
