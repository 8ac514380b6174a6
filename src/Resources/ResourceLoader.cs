using System;
using System.Drawing;
using System.IO;

namespace Bribenia.Resources {
    /// <summary>
    /// Finds resources embedded in this assembly by name and opens them as streams, images or
    /// icons.
    /// </summary>
    public static class ResourceLoader {
        #region Constants

        // This is just the standard stuff for .NET
        private const string EMBEDDED_NAME_FORMAT = "{0}.{1}";

        /// <summary>
        /// Names passed to Load are looked up under the "Resources." prefix inside the assembly
        /// name.
        /// </summary>
        private const string RESOURCE_NAME_FORMAT = "Resources.{0}";
        private const string IMAGE_NAME_FORMAT = "{0}.{1}";
        private const string ICON_NAME_FORMAT = "{0}.ico";

        #endregion

        #region Fields/Properties

        public static System.Reflection.Assembly CurrentAssembly { get; } = System.Reflection.Assembly.GetExecutingAssembly();
        public static System.Reflection.AssemblyName AssemblyName { get; } = CurrentAssembly.GetName();
        /// <summary>
        /// The name list is read once at type initialisation and used to answer lookups without an
        /// exception.
        /// </summary>
        public static string[] EmbeddedResources { get; } = CurrentAssembly.GetManifestResourceNames();

        #endregion

        #region Methods

        /// <summary>
        /// Qualifies the name with the assembly name, e.g. "Resources.logo.png" becomes
        /// "&lt;assembly&gt;.Resources.logo.png", and returns null if no such resource exists.
        /// </summary>
        public static Stream LoadEmbedded( string name ) {
            // Our embedded resources will be in the format AssemblyName.Resources...,
            // make sure it's qualified.
            name = string.Format( EMBEDDED_NAME_FORMAT, AssemblyName.Name, name );

            // If not found in the list of resources
            if ( Array.IndexOf( EmbeddedResources, name ) < 0 )
                return null;

            return CurrentAssembly.GetManifestResourceStream( name );
        }

        public static Stream Load( string name ) =>
            LoadEmbedded( string.Format( RESOURCE_NAME_FORMAT, name ) );

        public static Image LoadImage( string name, ImageType ext = ImageType.Png ) {
            // The enum name is lowercased to form the extension, so ImageType.Png looks up
            // "name.png".
            Stream img = Load( string.Format( IMAGE_NAME_FORMAT, name, ext.ToString().ToLowerInvariant() ) );
            // The stream stays open because a Bitmap built from a stream needs that stream for its
            // lifetime.
            return img == null ? null : new Bitmap( img );
        }
        public static Icon LoadIcon( string name ) {
            // An icon copies its data, so the stream can be closed at once.
            using ( Stream img = Load( string.Format( ICON_NAME_FORMAT, name ) ) )
                return img == null ? null : new Icon( img );
        }

        #endregion
    } //ResourceLoader
} //Bribenia.Resources
