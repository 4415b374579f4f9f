/*
 * Loads the About image, the logo and the main icon from resources embedded in the assembly under
 * fixed manifest names. Each property read opens the resource and builds a new Bitmap or Icon with
 * no caching, so every caller gets its own object. Any failure, including a missing resource, is
 * traced with its message and stack, and the property returns null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Diagnostics;

namespace PAM.Customization
{
    public static class ImgContainer
    {
        /// <summary>
        /// The name must match the manifest resource name exactly, including its prefix and
        /// extension case. An unknown name gives a null stream, the Bitmap constructor then throws,
        /// and the catch returns null.
        /// </summary>
        private static Bitmap getBitmap(string imgname)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream(imgname);
                return new Bitmap(stream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Works like getBitmap but builds an Icon, so a resource that is not in icon format also
        /// ends in the catch and returns null.
        /// </summary>
        private static Icon getIcon(string imgname)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream stream = assembly.GetManifestResourceStream(imgname);
                return new Icon(stream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Builds a new bitmap from the resource on every read; callers must check for null.
        /// </summary>
        public static Bitmap AboutImg
        {
            get
            {
                return getBitmap("Customization.Images.about.JPG");
            }
        }

        public static Bitmap LogoImg
        {
            get
            {
                return getBitmap("Customization.Images.logo.GIF");
            }
        }

        public static Icon MainIcon
        {
            get
            {
                return getIcon("Customization.Images.mainicon.ICO");
            }
        }        
    }
}
