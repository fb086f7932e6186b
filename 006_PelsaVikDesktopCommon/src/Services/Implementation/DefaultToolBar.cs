/*
 * Collects toolbar items in a bindable collection and builds a single WPF ToolBar whose
 * ItemsSource is that collection, so items added before or after building appear through the
 * binding.
 */
using System.Windows.Controls;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;
using Caliburn.Micro;
using System;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    internal sealed class DefaultToolBar : IToolBar, IBuildable<ToolBar>
    {
        private readonly Lazy<ToolBar> _builder;
        private readonly BindableCollection<object> _items = new BindableCollection<object>();

        public DefaultToolBar()
        {
            // Lazy makes every Build call return the same ToolBar instance, which is created on
            // the first call.
            _builder = new Lazy<ToolBar>(CreateToolBar);
        }

        public void AddItem(object item)
        {
            _items.Add(item);
        }

        public ToolBar Build()
        {
            return _builder.Value;
        }

        private ToolBar CreateToolBar()
        {
            var toolbar = new ToolBar();
            toolbar.ItemsSource = _items;
            return toolbar;
        }
    }
}
