/*
 * A designer extender that stores a resource key per component. In EndInit it finds the resource
 * class by name in its own assembly, reads that class's static ResourceManager, and sets each
 * component's Text to the key's text in the current UI language.
 */
using System.ComponentModel;
using System.Resources;

namespace RegeditSharp.Controls;

/// <summary>
/// Gives each component the text of a resource key (Text_ResourceKey), from the resource class
/// ResourceClassName names, in the current UI language; EndInit sets the texts again.
/// </summary>
[ProvideProperty("Text_ResourceKey", typeof(object))]
public class ComponentTextExtender : Component, IExtenderProvider, ISupportInitialize
{
    /// <summary>
    /// Keyed by component reference; a null key removes the entry.
    /// </summary>
    private readonly Dictionary<object, string> _Keys = new();

    public string? ResourceClassName { get; set; }

    public bool CanExtend(object extendee) => extendee is Control or ToolStripItem or ColumnHeader;

    public string? GetText_ResourceKey(object component) => _Keys.TryGetValue(component, out var key) ? key : null;

    public void SetText_ResourceKey(object component, string? resourceKey)
    {
        if (resourceKey is null) _Keys.Remove(component);
        else _Keys[component] = resourceKey;
    }

    public void BeginInit()
    {
    }

    public void EndInit()
    {
        // If the class, or its ResourceManager property, is not found, this returns and every text
        // stays as it is.
        var resources = GetType().Assembly.GetType(ResourceClassName ?? string.Empty)?.GetProperty("ResourceManager")?.GetValue(null) as ResourceManager;
        if (resources is null) return;
        foreach (var pair in _Keys)
        {
            string? text = resources.GetString(pair.Value);
            // A key with no text leaves the component's designer text in place.
            if (text is null) continue;
            switch (pair.Key)
            {
                case Control control: control.Text = text; break;
                case ToolStripItem item: item.Text = text; break;
                case ColumnHeader header: header.Text = text; break;
            }
        }
    }
}
