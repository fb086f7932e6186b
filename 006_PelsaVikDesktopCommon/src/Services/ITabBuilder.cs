/*
 * Fluent builder for one toolbar tab: adds a named toolbar with an optional ordering callback, or
 * addresses one by name, each returning an item builder.
 */
using System;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;

namespace PelsaVik.Desktop.Common.Services
{
    public interface ITabBuilder
    {
        IToolBarBuilder AddToolBar(string name, Action<IPartBuilder<IToolBar>> orderer = null);

        IToolBarBuilder OnToolBar(string name);
    }
}
