/*
 * Models one node of a config class tree for WPF binding: child nodes in Items, the class's rows,
 * inheritance entries and subclasses, plus expansion and selection state. Clone builds a deep copy
 * in which each node points back through MasterCTVI to the node it copies, and expanding a copy
 * pushes the new state to that master node. A single shared Dummy node serves as a "Processing..."
 * placeholder child, and the Delete methods take it out.
 */
using Assimp.ConfigParsing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Tools.TORDENEX;

#region ConfigTreeViewItem class

public class ConfigTreeViewItem : INotifyPropertyChanged, ICloneable
{
    #region PropertyChangedStuff
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string property)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    #endregion

    #region Public fields

    public string Name { get; set; } = "";
    public string Path { get; set; } = "<unknown>";

    public Entry configPointer = Entry.Zero;
    public Entry rootConfigPointer = Entry.Zero;
    public Entry baseConfigPointer = Entry.Zero;

    public int ID { get; set; }

    public ConfigTreeViewItem Parent { get; set; }
    /// <summary>
    /// Clone sets this to the node being copied. When it is not null, IsExpanded forwards changes
    /// to it.
    /// </summary>
    public ConfigTreeViewItem MasterCTVI { get; set; }

    public string BasePath;

    public bool IsItemVisible { get; set; } = true;
    public bool IsChildOrItemVisible { get; set; } = true;

    public ObservableCollectionEx<ConfigTreeViewItem> Items { get; set; } = new ObservableCollectionEx<ConfigTreeViewItem>();
    public ObservableCollection<ClassEditorRow> ClassVariables { get; set; } = new ObservableCollection<ClassEditorRow>();
    public ObservableCollection<InheritanceItem> InheritanceItems { get; set; } = new ObservableCollection<InheritanceItem>();
    public ObservableCollectionEx<SubClass> SubClasses { get; set; } = new ObservableCollectionEx<SubClass>();

    public bool _isExpanded;

    public bool IsExpanded
    {
        get { return _isExpanded; }
        set
        {
            // Only a real change notifies and forwards. Setting the same value again neither
            // raises IsExpanded nor touches the master, and a chain of copies passes the value up
            // one link at a time.
            if (_isExpanded != value)
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");

                // If we're cloned, also set the master
                if (MasterCTVI != null)
                {
                    MasterCTVI.IsExpanded = value;
                }
            }
        }
    }

    public bool _isSelected;
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }

    public IList AllChildren
    {
        get
        {
            // A new CompositeCollection is built on each read, with Items listed before
            // SubClasses.
            var composite = new CompositeCollection();
            composite.Add(new CollectionContainer() { Collection = Items });
            composite.Add(new CollectionContainer() { Collection = SubClasses });

            return composite;
        }
    }

    /// <summary>
    /// One static placeholder shared across all nodes. Contains and Remove find it by reference, as
    /// this class does not override Equals.
    /// </summary>
    public static ConfigTreeViewItem Dummy { get; set; } = new ConfigTreeViewItem() { Name = "Processing...", IsChildOrItemVisible = true, IsItemVisible = true };

    #endregion

    #region Public methods

    /// <summary>
    /// Recurses through Items only, so nodes in SubClasses are not touched. Each changed node also
    /// forwards the change to its master.
    /// </summary>
    public void SetExpanded(bool isExpanded)
    {
        this.IsExpanded = isExpanded;

        foreach (ConfigTreeViewItem item in Items)
        {
            item.SetExpanded(isExpanded);
        }
    }

    public void DeleteDummyChildSafely()
    {
        if (Items.Contains(ConfigTreeViewItem.Dummy))
        {
            // Removal is queued on the application dispatcher and runs later, so Items still holds
            // the placeholder when this returns. The Contains check runs on the calling thread.
            App.Current.Dispatcher.BeginInvoke(() =>
            {
                Items.Remove(ConfigTreeViewItem.Dummy);
            });
        }
    }
    /// <summary>
    /// Removes the placeholder at once on the calling thread, unlike DeleteDummyChildSafely.
    /// </summary>
    public void DeleteDummyChild()
    {
        if (Items.Contains(ConfigTreeViewItem.Dummy))
        {
            Items.Remove(ConfigTreeViewItem.Dummy);
        }
    }
    
    /// <summary>
    /// Deep copy: child nodes are cloned recursively with the new node as their Parent, and rows,
    /// inheritance items and subclasses are copied through their own Clone. IsExpanded is set in
    /// the initializer before MasterCTVI, so building the copy never pushes state to the original.
    /// </summary>
    public object Clone(ConfigTreeViewItem parentCTVI)
    {
        // Create Another CTVI with the MasterCTVI set to this
        ConfigTreeViewItem returnVal = new ConfigTreeViewItem()
        {
            Name = Name,
            Path = Path,
            configPointer = configPointer,
            rootConfigPointer = rootConfigPointer,
            baseConfigPointer = baseConfigPointer,
            ID = ID,
            BasePath = BasePath,
            IsItemVisible = IsItemVisible,
            IsExpanded = IsExpanded,
            IsChildOrItemVisible = IsChildOrItemVisible,
            IsSelected = IsSelected,
            Parent = parentCTVI,
            MasterCTVI = this,
        };

        foreach (ConfigTreeViewItem item in Items)
        {
            returnVal.Items.Add((ConfigTreeViewItem)item.Clone(returnVal));
        }

        foreach (ClassEditorRow item in ClassVariables)
        {
            returnVal.ClassVariables.Add((ClassEditorRow)item.Clone());
        }

        foreach (InheritanceItem item in InheritanceItems)
        {
            returnVal.InheritanceItems.Add((InheritanceItem)item.Clone());
        }

        foreach (SubClass item in SubClasses)
        {
            returnVal.SubClasses.Add((SubClass)item.Clone());
        }
        return returnVal;
    }

    /// <summary>
    /// Same as Clone(parentCTVI) except that Parent stays null. The copied children still get this
    /// new node as their Parent.
    /// </summary>
    public object Clone()
    {
        // Create Another CTVI with the MasterCTVI set to this
        ConfigTreeViewItem returnVal = new ConfigTreeViewItem()
        {
            Name = Name,
            Path = Path,
            configPointer = configPointer,
            rootConfigPointer = rootConfigPointer,
            baseConfigPointer = baseConfigPointer,
            ID = ID,
            BasePath = BasePath,
            IsItemVisible = IsItemVisible,
            IsExpanded = IsExpanded,
            IsChildOrItemVisible = IsChildOrItemVisible,
            IsSelected = IsSelected,
            MasterCTVI = this,
        };

        foreach (ConfigTreeViewItem item in Items)
        {
            returnVal.Items.Add((ConfigTreeViewItem)item.Clone(returnVal));
        }

        foreach (ClassEditorRow item in ClassVariables)
        {
            returnVal.ClassVariables.Add((ClassEditorRow)item.Clone());
        }

        foreach (InheritanceItem item in InheritanceItems)
        {
            returnVal.InheritanceItems.Add((InheritanceItem)item.Clone());
        }

        foreach (SubClass item in SubClasses)
        {
            returnVal.SubClasses.Add((SubClass)item.Clone());
        }
        return returnVal;
    }
    #endregion
}

#endregion
