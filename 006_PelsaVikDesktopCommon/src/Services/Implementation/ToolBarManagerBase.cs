/*
 * Assembles toolbar tabs from lazily created tabs, toolbars and items, each carrying ordering or
 * path metadata. AddTab, InTab and the nested builders all add to the manager's own three lists,
 * so later builds see every registration. Build orders the tabs, fills each tab's tray with its
 * ordered toolbars and their ordered items, and adds the tab views to the given collection once.
 * After that, Append inserts only tabs registered since then, at their ordered position in the
 * same collection.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;
using PelsaVik.WindowsPresentation.Controls;
using System.Windows.Controls;
using Caliburn.Micro;

#endregion

namespace PelsaVik.Desktop.Common.Services.Implementation;

public abstract class ToolBarManagerBase : IToolBarManager, IToolBarPartsFactory
{
  private readonly List<Lazy<IToolBarItem, IPath>> _items;
  private readonly List<Lazy<IMainToolBarTab, IOrderable>> _tabs;
  private readonly List<Lazy<IToolBar, IPath>> _toolBars;
  private bool _isBuilt;
  /// <summary>
  /// Holds the Lazy instances themselves, and Lazy does not override equality, so membership is by
  /// reference and a newly added tab part always counts as unbuilt.
  /// </summary>
  private readonly HashSet<Lazy<IMainToolBarTab, IOrderable>> _builtTabs = new();
  /// <summary>
  /// Null until Build stores the target collection; AppendTabs runs only after _isBuilt is set,
  /// which happens in the same Build call.
  /// </summary>
  IObservableCollection<ToolbarTabItem>? _collection;
  protected ToolBarManagerBase(IEnumerable<Lazy<IMainToolBarTab, IOrderable>> tabs, IEnumerable<Lazy<IToolBar, IPath>> toolBars, IEnumerable<Lazy<IToolBarItem, IPath>> items)
  {
    _toolBars = toolBars.ToList();
    _tabs = tabs.ToList();
    _items = items.ToList();
  }

  /// <summary>
  /// The factory is not called here; the part only records the name, the factory and any ordering
  /// the orderer sets, and the returned builder adds toolbars under this tab name.
  /// </summary>
  public ITabBuilder AddTab(string name, Func<IMainToolBarTab> factory, Action<IPartBuilder<IMainToolBarTab>>? orderer = null)
  {
    var builder = new PartBuilder<IMainToolBarTab>(name, factory);
    orderer?.Invoke(builder);
    var tab = builder.ToPart();
    _tabs.Add(tab);
    return new TabBuilder(this, _toolBars, _items, name);
  }

  public ITabBuilder AddTab(string name, object header, Action<IPartBuilder<IMainToolBarTab>>? orderer = null)
  {
    // The tab is created lazily from the header only when first read; it joins the built set only
    // when Build or Append turns it into a view.
    var builder = new PartBuilder<IMainToolBarTab>(name, () => CreateTab(name, header));
    orderer?.Invoke(builder);
    var tab = builder.ToPart();
    _tabs.Add(tab);
    return new TabBuilder(this, _toolBars, _items, name);
  }

  public void Append()
  {
    // Before Build there is no collection to insert into; parts added meanwhile are still picked
    // up, because Build reads the same lists.
    if (!_isBuilt)
    {
      return;
    }
    AppendTabs();
  }

  private void AppendTabs()
  {
    var orderedTabs = CompositionOrderer.Order(_tabs);
    var groupedItems = CompositionGrouper.Group(_items);
    var groupedToolBars = CompositionGrouper.Group(_toolBars);
    // Starts at -1 so the first ordered tab gets index 0; with ordered tabs A, B, C where A and C
    // were built earlier, B is inserted at 1.
    int order = -1;
    
    foreach (var tab in orderedTabs)
    {
      order++;
      // A tab already in the built set was built earlier, so only tabs added after Build
      // are turned into views here; order still counts every tab so the insert index matches its
      // ordered position.
      if (_builtTabs.Contains(tab))
      {
        continue;
      }
      var tabItems = groupedItems.FindByName(tab.Metadata.Name);
      var tabToolBars = groupedToolBars.FindByName(tab.Metadata.Name);
      // Unlike BuildUp, this only guards the tray filling, so a new tab lacking items or toolbars
      // is still inserted below.
      if (tabItems != null && tabToolBars != null)
      {
        foreach (var toolBars in CompositionOrderer.Order(tabToolBars.Children.Select(c => c.Item)))
        {
          var toolBarItems = tabItems.Children.FindByName(toolBars.Metadata.Name);
          if (toolBarItems != null)
          {
            foreach (var item in CompositionOrderer.Order(toolBarItems.Children.Select(c => c.Item)).Select(i => i.Value))
            {
              toolBars.Value.AddItem(BuildUp(item));
            }
          }
          var toolBar = toolBars.Value.Build();
          tab.Value.ToolBarTray.AddToolBar(toolBar);
        }
      }
      
      // The index assumes every earlier ordered tab is already in the collection; tabs without
      // items or toolbars are inserted as well.
      _collection.Insert(order, tab.Value.Build());
      _builtTabs.Add(tab);
    }
  }
  
  public ITabBuilder InTab(string name)
  {
    return new TabBuilder(this, _toolBars, _items, name);
  }
  
  /// <summary>
  /// A second call is ignored, so the collection passed first stays the one that Append inserts
  /// into.
  /// </summary>
  public virtual void Build(IObservableCollection<ToolbarTabItem> items)
  {
    if (_isBuilt)
    {
      return;
    }
    var orderedTabs = BuildUp();
    // Built tabs are recorded, which later lets AppendTabs tell existing tabs from
    // new ones.
    items.AddRange(orderedTabs.Select(t => t.Value.Build()));
    _builtTabs.UnionWith(orderedTabs);
    _isBuilt = true;
    _collection = items;
  }

   private IList<Lazy<IMainToolBarTab, IOrderable>> BuildUp()
  {
    var orderedTabs = CompositionOrderer.Order(_tabs);
    var groupedItems = CompositionGrouper.Group(_items);
    var groupedToolBars = CompositionGrouper.Group(_toolBars);

    foreach (var tab in orderedTabs)
    {
      var tabItems = groupedItems.FindByName(tab.Metadata.Name);
      // A tab gets toolbars from this pass only when both items and toolbars are registered under
      // its name; otherwise nothing is added to its tray, but it is still returned and shown.
      if (tabItems == null)
      {
        continue;
      }
      var tabToolBars = groupedToolBars.FindByName(tab.Metadata.Name);
      if ( tabToolBars == null)
      {
        continue;
      }

      foreach (var toolBars in CompositionOrderer.Order(tabToolBars.Children.Select(c => c.Item)))
      {
        var toolBarItems = tabItems.Children.FindByName(toolBars.Metadata.Name);
        if (toolBarItems != null)
        {
          foreach (var item in CompositionOrderer.Order(toolBarItems.Children.Select(c => c.Item)).Select(i => i.Value))
          {
            toolBars.Value.AddItem(BuildUp(item));
          }
        }
        var toolBar = toolBars.Value.Build();
        tab.Value.ToolBarTray.AddToolBar(toolBar);
      }
    }
    return orderedTabs;
  }
  /// <summary>
  /// When no tab has the name, tab is set to null despite its non-nullable type, so callers must
  /// check the return value.
  /// </summary>
  public virtual bool TryFindTab(string name, out IMainToolBarTab tab)
  {
    // Reading Value creates the tab.
    var tabLazy = _tabs.FindByName(name);
    if (tabLazy != null )
    {
      tab = tabLazy.Value;
      return true;
    }
    tab = null!;
    return false;
  }

  public virtual IToolBar CreateToolBar()
  {
    return new DefaultToolBar();
  }

  public abstract IMainToolBarTab CreateTab(string name, object header);

  /// <summary>
  /// Buildable items, including ToolBarItemWrapper, are replaced by what Build returns; a UIElement
  /// is used as is, and anything else goes through BindToView, falling back to the object itself
  /// when that gives null.
  /// </summary>
  protected virtual object BuildUp(object item)
  {
    if (item is IBuildable<object> buildable)
    {
      item = buildable.Build();
    }

    return item is UIElement ? item : item.BindToView(true) ?? item;
  }
  /// <summary>
  /// Receives the manager's own toolbar and item lists, not copies, so its additions reach later
  /// Build or Append calls.
  /// </summary>
  internal class TabBuilder : ITabBuilder
  {
    private readonly IToolBarPartsFactory _factory;
    private readonly IList<Lazy<IToolBarItem, IPath>> _items;
    private readonly string _tabName;
    private readonly IList<Lazy<IToolBar, IPath>> _toolBars;

    public TabBuilder(IToolBarPartsFactory factory, IList<Lazy<IToolBar, IPath>> toolBars,
      IList<Lazy<IToolBarItem, IPath>> items, string tabName)
    {
      _factory = factory;
      _toolBars = toolBars;
      _items = items;
      _tabName = tabName;
    }

    public IToolBarBuilder AddToolBar(string name, Action<IPartBuilder<IToolBar>>? orderer = null)
    {
      // The tab name becomes the toolbar's path, so the grouping by tab name finds it; the toolbar
      // itself is created through CreateToolBar only on first read.
      var builder = new PartPathBuilder<IToolBar>(name, () => _factory.CreateToolBar(), _tabName);
      orderer?.Invoke(builder);
      var toolBar = builder.ToPathPart();
      _toolBars.Add(toolBar);
      return new ToolBarBuilder(_items, _tabName, name);
    }

    public IToolBarBuilder OnToolBar(string name)
    {
      return new ToolBarBuilder(_items, _tabName, name);
    }
  }

  internal class ToolBarBuilder : IToolBarBuilder
  {
    private readonly IList<Lazy<IToolBarItem, IPath>> _items;
    private readonly string _tabName;
    private readonly string _toolBarName;

    public ToolBarBuilder(IList<Lazy<IToolBarItem, IPath>> items, string tabName, string toolBarName)
    {
      _items = items;
      _tabName = tabName;
      _toolBarName = toolBarName;
    }

    public IToolBarBuilder AddItem(string name, object item, Action<IPartBuilder<IToolBarItem>>? orderer = null)
    {
      // The item's path is the tab name, then the toolbar name, so it is found under the tab's
      // group and then in that toolbar's child group.
      var builder = new PartPathBuilder<IToolBarItem>(name, CreateToolBarItemFactory(item), _tabName, _toolBarName);
      orderer?.Invoke(builder);
      var part = builder.ToPathPart();
      _items.Add(part);
      return this;
    }

    private static Func<IToolBarItem> CreateToolBarItemFactory(object item)
    {
      // Objects that are not IToolBarItem are wrapped so they fit the item list; the wrapper's
      // Build hands the original object back during BuildUp.
      return item is IToolBarItem ? () => (IToolBarItem)item : () => new ToolBarItemWrapper(item);
    }

    internal class ToolBarItemWrapper : IToolBarItem, IBuildable<object>
    {
      private readonly object _item;

      public ToolBarItemWrapper(object item)
      {
        _item = item;
      }

      public object Build()
      {
        return _item;
      }
    }
  }
}
