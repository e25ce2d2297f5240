/*
 * Tests the undo history of ActionManager with an action that adds an item to a shared list and
 * removes it on undo. The list shows which actions ran and in what order, so it proves both that
 * RecordAction runs the action and what Undo and Redo walk over.
 */
using System.Collections.Generic;
using MelleRa.Undo;
using NUnit.Framework;

namespace MelleRa.Windows.Controls.Tests
{
    [TestFixture]
    public class ActionManagerTests
    {
        /// <summary>
        /// Undoes with List.Remove, which drops the first equal item; the tests use distinct items,
        /// so the log stays exact.
        /// </summary>
        private class AppendAction : AbstractAction
        {
            private readonly List<string> _log;
            private readonly string _item;

            public AppendAction(List<string> log, string item)
            {
                _log = log;
                _item = item;
                Name = "Append " + item;
            }

            protected override void ExecuteCore()
            {
                _log.Add(_item);
            }

            protected override void UnExecuteCore()
            {
                _log.Remove(_item);
            }
        }

        [Test]
        public void RecordActionExecutesButKeepsNothingWhileRecordingIsOff()
        {
            var log = new List<string>();
            var manager = new ActionManager();

            // RecordAction executes the action even with recording off; the Undo that follows has
            // no history and leaves "a" in place.
            manager.RecordAction(new AppendAction(log, "a"));
            manager.Undo();

            CollectionAssert.AreEqual(new[] { "a" }, log);
        }

        [Test]
        public void UndoAndRedoStepAlongTheRecordedHistory()
        {
            var log = new List<string>();
            var manager = new ActionManager { EnableRecordingActions = true };
            manager.RecordAction(new AppendAction(log, "a"));
            manager.RecordAction(new AppendAction(log, "b"));

            manager.Undo();
            manager.Undo();
            // A third Undo with only two actions recorded does nothing and does not throw.
            manager.Undo();
            CollectionAssert.IsEmpty(log);

            manager.Redo();
            CollectionAssert.AreEqual(new[] { "a" }, log);

            // Recording after an undo drops the redo branch: "b" is lost, so the next Redo has
            // nothing to replay.
            manager.RecordAction(new AppendAction(log, "c"));
            manager.Redo();
            CollectionAssert.AreEqual(new[] { "a", "c" }, log);
            manager.Undo();
            // Undo then Redo of "c" puts the log back to { "a", "c" }.
            manager.Redo();
            CollectionAssert.AreEqual(new[] { "a", "c" }, log);
        }
    }
}
