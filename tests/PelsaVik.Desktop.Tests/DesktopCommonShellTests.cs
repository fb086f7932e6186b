/*
 * Tests the shell plumbing. Three logging modules are exported through MEF with names and
 * Before/After hints, composed with ModuleManager from one TypeCatalog, and driven through their
 * lifecycle while every call is appended to a shared static log. The expected log is built from
 * whatever setup order the manager chose, so the test fixes the phase order and that every phase
 * keeps the same module order, not one exact ordering. A second test checks the part orderer with
 * a cycle, a Before hint and a hint naming no part.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Modules;
using PelsaVik.Client.Common;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Framework;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    /// <summary>
    /// 006's shell plumbing: modules composed by MEF and run in order by the Solution Center's module
    /// manager, and parts ordered by their Before/After names.
    /// </summary>
    public class DesktopCommonShellTests
    {
        /// <summary>
        /// Shared by every logging module and cleared at the start of the lifecycle test; xUnit
        /// runs the tests of one class one after another, so they do not interleave here.
        /// </summary>
        private static readonly List<string> Log = new List<string>();

        private abstract class LoggingModule : ModuleBase
        {
            public override void Setup() => Log.Add("Setup:" + GetType().Name);

            public override void Initialize() => Log.Add("Initialize:" + GetType().Name);

            public override void TearDown() => Log.Add("TearDown:" + GetType().Name);
        }

        /// <summary>
        /// Settings must follow Clients and Shell must precede Settings, so Settings is last
        /// whichever way Clients and Shell fall.
        /// </summary>
        [Export(typeof(IModule)), Name("Settings"), Order(After = "Clients")]
        private class Settings : LoggingModule
        {
        }

        [Export(typeof(IModule)), Name("Clients")]
        private class Clients : LoggingModule
        {
        }

        [Export(typeof(IModule)), Name("Shell"), Order(Before = "Settings")]
        private class Shell : LoggingModule, IShellStateModule, IShutdownModule
        {
            public void OnShellLoaded(IShell shell) => Log.Add("ShellLoaded:" + GetType().Name);

            public Task OnShutdown(CancelEventArgs e)
            {
                Log.Add("Shutdown:" + GetType().Name);
                // Setting Cancel asks that shutdown be stopped; the test checks the flag is still
                // set after OnShutDown.
                e.Cancel = true;
                return Task.CompletedTask;
            }
        }

        private class FakeShell : ViewAware, IShell
        {
        }

        [Fact]
        public async Task ModuleManager_runs_the_lifecycle_of_the_composed_modules_in_their_order()
        {
            Log.Clear();
            var catalog = new TypeCatalog(typeof(Settings), typeof(Clients), typeof(Shell), typeof(ModuleManager));
            using var container = new CompositionContainer(catalog);
            var manager = container.GetExportedValue<IModuleManager>();

            manager.Setup();
            manager.Initialize();
            manager.ShellLoaded(new FakeShell());
            var closing = new CancelEventArgs();
            await manager.OnShutDown(closing);
            manager.TearDown();

            // Substring(6) strips the "Setup:" prefix, leaving the module's type name.
            var order = Log.Where(l => l.StartsWith("Setup:")).Select(l => l.Substring(6)).ToList();
            Assert.Equal(3, order.Count);
            Assert.Equal("Settings", order.Last());
            var expected = order.Select(n => "Setup:" + n)
                .Concat(order.Select(n => "Initialize:" + n))
                .Concat(new[] { "ShellLoaded:Shell", "Shutdown:Shell" })
                .Concat(order.Select(n => "TearDown:" + n));
            // ShellLoaded and Shutdown reach only Shell, the one module implementing those
            // interfaces, and tear-down keeps the setup order rather than reversing it.
            Assert.Equal(expected, Log);
            Assert.True(closing.Cancel);
            // Find returns the composed module that implements the given interface.
            Assert.IsType<Shell>(manager.Find<IShutdownModule>());
        }

        [Fact]
        public void CompositionOrderer_puts_parts_after_what_they_follow_and_breaks_a_cycle()
        {
            var parts = new[]
            {
                new PartBuilder<string>("a", "A").AfterPart("b"),
                new PartBuilder<string>("b", "B").AfterPart("a"),
                new PartBuilder<string>("c", "C").BeforePart("a"),
                new PartBuilder<string>("d", "D").AfterPart("missing"),
            }.Cast<PartBuilder<string>>().Select(p => p.ToPart());

            // a and b each follow the other, a cycle the orderer has to break; c must come before
            // a; and d follows a name that no part has.
            var ordered = parts.Order().Select(p => p.Value).ToList();

            // All four values come back exactly once despite the cycle.
            Assert.Equal(new[] { "A", "B", "C", "D" }, ordered.OrderBy(v => v));
            Assert.True(ordered.IndexOf("C") < ordered.IndexOf("A"));
            // D, whose only hint names no part, ends up last.
            Assert.Equal("D", ordered.Last());
        }
    }
}
