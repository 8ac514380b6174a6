namespace Bribenia {
    public static class MwReflection {
        /// <summary>
        /// Sets a public instance property by name; does nothing where the object lacks it (Mono's
        /// dialogs have no AutoUpgradeEnabled).
        /// </summary>
        public static void SetPropertyValue(object obj, string name, object value) {
            var property = obj?.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
                property.SetValue(obj, value, null);
        }
    }
}
