/*
 * A node in a tree of checkable attributes whose IsIncluded is a three-state check: true, false,
 * or null for a mix of children. Setting a definite value on a parent pushes it down to every
 * child, and UpdateIsIncluded recomputes a parent from its children, with IsIncludedChanged as the
 * hook run after each change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace RalleVan;

public class AttributeTreeItem : INotifyPropertyChanged
{
    private string name;
    private ObservableCollection<AttributeTreeItem> children;
    private bool hasValue;
    private bool ignoreChildChanges;
    private string displayName;

    public AttributeTreeItem(string id)
    {
        Id = id;
    }

    public string Name
    {
        get => name;
        set
        {
            name = value;
            FirePropertyChanged("Name");
        }
    }

    public string DisplayName
    {
        get => displayName;
        set
        {
            displayName = value;
            FirePropertyChanged("DisplayName");
        }
    }
    private bool? isIncluded = false;

    public bool? IsIncluded
    {
        get => isIncluded;
        set
        {
            isIncluded = value;
            FirePropertyChanged("IsIncluded");
            // While children are being set, this flag makes UpdateIsIncluded on this item return
            // early, so callbacks from the children cannot overwrite the value just assigned.
            ignoreChildChanges = true;
            // A null value is never pushed down, so a mixed parent leaves its children as they
            // are.
            if (IsParent && Children != null && isIncluded.HasValue)
                foreach (var attributeTreeItem in Children)
                    attributeTreeItem.IsIncluded = isIncluded;
            ignoreChildChanges = false;
            var isIncludedChanged = IsIncludedChanged;
            if (isIncludedChanged == null)
                return;
            isIncludedChanged();
        }
    }

    public bool IsParent { get; set; }

    public ObservableCollection<AttributeTreeItem> Children
    {
        get => children;
        set
        {
            children = value;
            FirePropertyChanged("Children");
        }
    }

    public bool HasValue
    {
        get => hasValue;
        set
        {
            hasValue = value;
            FirePropertyChanged("HasValue");
        }
    }

    public Action IsIncludedChanged { get; set; }

    public string Id { get; }

    public void UpdateIsIncluded()
    {
        if (ignoreChildChanges)
            return;
        // All true gives true, all false gives false, anything else null; for example true, true,
        // false folds to true then null. One child yields its own value, and an empty or null
        // Children collection throws.
        IsIncluded = children.Select(c => c.IsIncluded).Aggregate((previous, next) =>
        {
            if (previous.HasValue && next.HasValue)
            {
                if (previous.Value && next.Value)
                    return true;
                if (!previous.Value && !next.Value)
                    return false;
            }

            return new bool?();
        });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void FirePropertyChanged([Localizable(false)] string propertyName)
    {
        var propertyChanged = PropertyChanged;
        if (propertyChanged == null)
            return;
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
