/*
 * Exercises the JSON editor's schema dialog model, its two validation attributes and the web-view
 * visibility manager. The dialog is built once with the schema as the third argument, where it
 * fills the editor text, and once as the second, where the Inherited option is picked. The
 * validation test installs the integer option's schema in the static
 * KeyValueStorageStringJsonAttribute.JsonSchema and clears it in finally so later tests see none.
 * The visibility test subscribes to the static Hide and Show events and removes its handlers
 * afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NJsonSchema;
using PelsaVik.Desktop.JsonEditor;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.Desktop.JsonEditor.Validation;
using PelsaVik.Desktop.JsonEditor.ViewModels.Dialogs;
using Xunit;
using SchemaType = PelsaVik.Desktop.JsonEditor.SchemaType;

namespace PelsaVik.Desktop.Tests
{
    public class JsonEditorTests
    {
        [Fact]
        public void The_schema_dialog_opens_with_the_schema_and_keeps_the_inherited_option_picked()
        {
            var schema = "{\"type\":\"string\"}";
            Assert.Equal(schema, new EditSchemaDialogViewModel(false, null, schema, true).Editor.Text);

            var dialog = new EditSchemaDialogViewModel(true, schema, null, true);
            dialog.SelectedSchema = dialog.AvailableSchemaOptions.First(o => o.Id == SchemaType.Inherited);

            Assert.Equal(SchemaType.Inherited, dialog.SelectedSchema.Id);
        }

        [Fact]
        public async Task A_value_is_checked_against_the_schema_picked_from_the_options()
        {
            var integer = SchemaOption.CreateAvailableOptions(false, null, null).Single(o => o.Id == SchemaType.Integer);
            Assert.True(new SchemaStringJsonAttribute().IsValid(integer.Schema));
            Assert.False(new SchemaStringJsonAttribute().IsValid("{ \"type\": "));

            KeyValueStorageStringJsonAttribute.JsonSchema = await JsonSchema.FromJsonAsync(integer.Schema);
            try
            {
                var value = new KeyValueStorageStringJsonAttribute();
                // IsValid accepts an object with a Text property as well as a plain string: "42"
                // fits the integer schema, a JSON string does not, and text that isn't JSON fails
                // outright.
                Assert.True(value.IsValid(new TextHolder { Text = "42" }));
                Assert.False(value.IsValid(new TextHolder { Text = "\"forty-two\"" }));
                Assert.False(value.IsValid("{ not json"));
            }
            finally
            {
                KeyValueStorageStringJsonAttribute.JsonSchema = null;
            }
        }

        [Fact]
        public async Task Web_views_are_hidden_until_the_watched_task_ends()
        {
            var hidden = 0;
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the Show
            // handler's TrySetResult call.
            var shown = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler onHide = (s, e) => Interlocked.Increment(ref hidden);
            EventHandler onShow = (s, e) => shown.TrySetResult(true);
            WebViewVisibilityManagerBase.Hide += onHide;
            WebViewVisibilityManagerBase.Show += onShow;
            try
            {
                // Completed without running the watcher inline on this thread (it waits for the next task there).
                var work = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var manager = new WebViewVisibilityManagerBase();
                manager.HideWhile(work.Task);

                // Hide is raised synchronously inside HideWhile, so the count is already 1 here.
                Assert.Equal(1, hidden);
                await Task.Delay(100);
                Assert.False(shown.Task.IsCompleted);

                work.SetResult(true);
                // WhenAny against a 5-second delay stops the test from hanging if Show never
                // comes; Assert.Same then fails.
                Assert.Same(shown.Task, await Task.WhenAny(shown.Task, Task.Delay(5000)));

                // A failed task ends the hiding as well.
                shown = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                manager.HideWhile(Task.FromException(new InvalidOperationException()));
                Assert.Same(shown.Task, await Task.WhenAny(shown.Task, Task.Delay(5000)));
            }
            finally
            {
                WebViewVisibilityManagerBase.Hide -= onHide;
                WebViewVisibilityManagerBase.Show -= onShow;
            }
        }
    }
}
