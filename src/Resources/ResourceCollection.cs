/*
 * Hands out images and icons by name, asking ResourceLoader for each one only on its first request
 * and then returning the same object from a dictionary. Each dictionary has its own lock, taken by
 * both its getter and Dispose, so concurrent calls for one name load it only once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Bribenia.Resources {
    public enum ImageType {
        Png,
    }

    /// <summary>
    /// Loads images and icons through ResourceLoader once each and keeps them until disposed.
    /// </summary>
    public class ResourceCollection : IDisposable {
        private readonly Dictionary<string, Image> Images = new Dictionary<string, Image>();
        private readonly Dictionary<string, Icon> Icons = new Dictionary<string, Icon>();

        public Image GetImage( string name, ImageType type = ImageType.Png ) {
            lock ( Images ) {
                // Images are keyed by name and type together, so "play" as Png is stored as
                // "play.Png".
                string key = $"{name}.{type}";
                // A null result from the loader is stored too and is returned again later without
                // a retry.
                if ( !Images.TryGetValue( key, out Image image ) )
                    Images[key] = image = ResourceLoader.LoadImage( name, type );
                return image;
            }
        }

        public Icon GetIcon( string name ) {
            lock ( Icons ) {
                if ( !Icons.TryGetValue( name, out Icon icon ) )
                    Icons[name] = icon = ResourceLoader.LoadIcon( name );
                return icon;
            }
        }

        /// <summary>
        /// Disposes what was loaded; a later Get loads it again.
        /// </summary>
        public void Dispose() {
            lock ( Images ) {
                foreach ( Image image in Images.Values )
                    image?.Dispose();
                Images.Clear();
            }
            lock ( Icons ) {
                foreach ( Icon icon in Icons.Values )
                    icon?.Dispose();
                Icons.Clear();
            }
        }
    } //ResourceCollection
} //Bribenia.Resources
