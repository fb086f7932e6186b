/*
 * Entry point for composing the main toolbar: tabs are added by factory or by header, each with an
 * optional IPartBuilder ordering callback, and yield an ITabBuilder for adding toolbars. Build
 * then fills a Caliburn observable collection of ToolbarTabItem, and tabs can be looked up by
 * name.
 */
using System;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;
using PelsaVik.WindowsPresentation.Controls;
using Caliburn.Micro;
using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IToolBarManager
    {
        ITabBuilder AddTab(string name, Func<IMainToolBarTab> factory, Action<IPartBuilder<IMainToolBarTab>> orderer = null);

        ITabBuilder AddTab(string name, object header, Action<IPartBuilder<IMainToolBarTab>> orderer = null);

        ITabBuilder InTab(string name);

        void Build(IObservableCollection<ToolbarTabItem> items);

        bool TryFindTab(string name, out IMainToolBarTab tab);

        void Append();
    }
}
