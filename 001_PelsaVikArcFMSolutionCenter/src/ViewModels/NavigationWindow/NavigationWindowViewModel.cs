/*
 * Drives a window that shows the solution center's back and forward navigation history and lets
 * the user jump to, remove or clear entries in it. All history changes go through the shared
 * SolutionCenterViewModel, whose BackStack, ForwardStack and ActiveDeepLink this class reads and
 * changes but does not create. ShowWindow opens the window through the window manager once; while
 * _open stays true, later calls only bring it back into view. OnClose resets the flag so the next
 * call opens a new window. ExportTestPlan turns the history into a .linq statements script that
 * replays each deep link.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Caliburn.Micro;

using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.NavigationWindow;

public class NavigationWindowViewModel : Caliburn.Micro.Screen
{
    private readonly IWindowManager _windowManager;
    private readonly IAdvancedDebugging _advancedDebugging;
    private readonly Lazy<DeepLinkUrlCreator> _deepLinkUrlCreator;
    private WindowState _windowState;
    /// <summary>
    /// Set after ShowWindowAsync returns and cleared in OnClose; it decides whether ShowWindow
    /// opens a window or reuses the open one.
    /// </summary>
    private bool _open;
    public ISolutionCenterView SolutionCenterViewModel { get; }
    /// <summary>
    /// Starts true, so the window first opens above other windows until ToggleTopMost flips it.
    /// </summary>
    private bool _topMost = true;

    public NavigationWindowViewModel(
        ISolutionCenterView solutionCenterView,
        IWindowManager windowManager,
        IAdvancedDebugging advancedDebugging,
        Lazy<DeepLinkUrlCreator> deepLinkUrlCreator)
    {
        _windowManager = windowManager;
        _advancedDebugging = advancedDebugging;
        _deepLinkUrlCreator = deepLinkUrlCreator;
        SolutionCenterViewModel = solutionCenterView;
    }

    public bool AdvanceDebugging => _advancedDebugging.IsEnabled;

    public bool TopMost { get => _topMost; set => Set(ref _topMost, value); }
    public WindowState WindowState { get => _windowState; set => Set(ref _windowState, value); }

    public void ClearBackStack() => SolutionCenterViewModel.BackStack.Clear();

    public void ClearForwardStack() => SolutionCenterViewModel.ForwardStack.Clear();

    public void ToggleTopMost() => TopMost = !TopMost;

    public async Task ShowWindow()
    {
        if (!_open)
        {
            await _windowManager.ShowWindowAsync(this);
            _open = true;
        }
        else
        {
            // Setting TopMost to true and then back to false raises two property changes, lifting
            // the bound window above others once without leaving it pinned there.
            if (!TopMost)
            {
                TopMost = true;
                TopMost = false;
            }

            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
        }
    }

    public void OnClose(CancelEventArgs args)
    {
        // Clearing the flag makes the next ShowWindow call open a fresh window; args is left
        // untouched, so the close is never cancelled here.
        _open = false;
    }

    /// <summary>
    /// Calls Back(false) repeatedly until the top of BackStack is currentItem, then makes one final
    /// Back(true) call. Example: with entries C on top, then B, then A, and currentItem A, it calls
    /// Back(false) twice and then Back(true). The loop ends only when Peek returns currentItem.
    /// </summary>
    public async Task NavigateBack(DeepLinkArgs currentItem)
    {
        DeepLinkArgs currentBackStackItem;
        do
        {
            currentBackStackItem = SolutionCenterViewModel.BackStack.Peek();
            if (currentBackStackItem == currentItem)
                break;

            await SolutionCenterViewModel.Back(false);

        } while (currentBackStackItem != currentItem);

        await SolutionCenterViewModel.Back(true);
    }

    /// <summary>
    /// Mirrors NavigateBack on ForwardStack: it calls Forward(false) until the top entry is
    /// currentItem, then calls Forward(true).
    /// </summary>
    public async Task NavigateForward(DeepLinkArgs currentItem)
    {
        DeepLinkArgs currentForwardStackItem;
        do
        {
            currentForwardStackItem = SolutionCenterViewModel.ForwardStack.Peek();
            if (currentForwardStackItem == currentItem)
                break;

            await SolutionCenterViewModel.Forward(false);

        } while (currentForwardStackItem != currentItem);

        await SolutionCenterViewModel.Forward(true);
    }

    public void RemoveBackItem(DeepLinkArgs currentItem)
    {
        SolutionCenterViewModel.BackStack.Remove(currentItem);
    }

    public void RemoveForwardItem(DeepLinkArgs currentItem)
    {
        SolutionCenterViewModel.ForwardStack.Remove(currentItem);
    }

    /// <summary>
    /// Writes nothing if the dialog is cancelled. Otherwise it writes a script that starts each
    /// back entry, in the reverse of BackStack's enumeration order, with a 5000 ms pause after each
    /// one.
    /// </summary>
    public async Task ExportTestPlan()
    {
        SaveFileDialog myStream = new SaveFileDialog
        {
            Filter = @"linq files (*.linq)|*.linq",
            RestoreDirectory = true,
        };

        if (myStream.ShowDialog() == DialogResult.OK)
        {
            using Stream fileStream = myStream.OpenFile();
            using StreamWriter streamWriter = new StreamWriter(fileStream);
            await streamWriter.WriteLineAsync("<Query Kind=\"Statements\" />");
            streamWriter.WriteLine("var waitTime = 5000;");

            foreach (DeepLinkArgs currentForwardStackItem in SolutionCenterViewModel.BackStack.Reverse())
            {
                streamWriter.WriteLine("Process.Start(\"" + _deepLinkUrlCreator.Value.CreateDeepLinkUri(currentForwardStackItem, false) + "\");");
                streamWriter.WriteLine("Thread.Sleep(waitTime);");
            }

            // The active deep link is written last, with no pause after it, so the replay ends on
            // the page that was showing when the script was exported.
            streamWriter.WriteLine("Process.Start(\"" + _deepLinkUrlCreator.Value.CreateDeepLinkUri(SolutionCenterViewModel.ActiveDeepLink, false) + "\");");

            return;
        }
    }
}
