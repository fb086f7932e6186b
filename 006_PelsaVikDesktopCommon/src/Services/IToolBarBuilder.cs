/*
 * Fluent builder that adds named items to a toolbar with an optional ordering callback, returning
 * an IToolBarBuilder so calls chain.
 */
using System;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IToolBarBuilder
    {
        IToolBarBuilder AddItem(string name, object item, Action<IPartBuilder<IToolBarItem>> orderer = null);
    }
}
