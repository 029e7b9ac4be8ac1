/*
 * Serves localized resource values by key from a single shared instance, using the culture stored
 * on AppResources; switching culture raises one change notification so bindings re-read their
 * values.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace QuateVio;

public class LocalizationResourceManager : INotifyPropertyChanged
{

    private LocalizationResourceManager()
    {
        Resources.Languages.AppResources.Culture = CultureInfo.CurrentCulture;
    }

    public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();   //This is singleton

    /// <summary>
    /// A key with no resource yields an empty byte array, not null.
    /// </summary>
    public object this[string resourceKey] => Resources.Languages.AppResources.ResourceManager.GetObject(resourceKey, Resources.Languages.AppResources.Culture) ?? Array.Empty<byte>();       //This is indexer property, returns the difference strings

    public void SetCulture(CultureInfo culture)
    {
        Resources.Languages.AppResources.Culture = culture;
        // A null property name tells listeners that every property changed, which includes the
        // indexer values.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
    public event PropertyChangedEventHandler? PropertyChanged;
}
