/*
 * Checks the stack behaviour of UndoManager using SetValue, an action that logs its item on Commit
 * and then tries to register a new action during that replay. The tests expect undo and redo to
 * move entries between the two lists and a new registration to clear redo. They also expect
 * UndoManagerChanged to report the state after each step, and two registrations of the same action
 * on the same item to merge.
 */
using System.Collections.Generic;
using PelbeTro.Utilities;
using Xunit;

namespace PelbeTro.Tests
{
    public class UndoManagerTests
    {
        private class SetValue : UndoAction
        {
            private readonly List<string> _log;
            private readonly UndoManager _manager;
            public SetValue(string item, List<string> log, UndoManager manager) : base(item) { _log = log; _manager = manager; }
            /// <summary>
            /// Undo and Redo replay through Commit, so the log records which entry ran.
            /// </summary>
            public override void Commit()
            {
                _log.Add((string)Items[0]);
                // A replay that registers again must be ignored.
                _manager.Register(new SetValue("replay", _log, _manager));
            }
        }

        [Fact]
        public void UndoAndRedoReplayInStackOrder()
        {
            var log = new List<string>();
            var manager = new UndoManager();
            foreach (var name in new[] { "A", "B", "C" })
                manager.Register(new SetValue(name, log, manager));

            manager.Undo();
            manager.Undo();
            // Undo pops the newest entry first, so C then B replay, leaving A to undo and C and B
            // to redo.
            Assert.Equal(new[] { "C", "B" }, log);
            Assert.Single(manager.UndoList);
            Assert.Equal(2, manager.RedoList.Count);

            // Redo's result holds B at index 0, since B was undone last.
            Assert.Equal("B", manager.Redo()[0]);
            Assert.True(manager.CanRedo);

            manager.Register(new SetValue("D", log, manager));
            // Registering D drops the remaining redo entry, C, and redoing an empty list is
            // expected to throw InvalidOperationException.
            Assert.False(manager.CanRedo);
            Assert.Equal(3, manager.UndoList.Count);
            Assert.Throws<System.InvalidOperationException>(() => manager.Redo());
        }

        [Fact]
        public void ListenersSeeWhatCanBeUndoneAndRedoneAfterUndoAndRedo()
        {
            var log = new List<string>();
            var manager = new UndoManager();
            manager.Register(new SetValue("A", log, manager));
            manager.Register(new SetValue("B", log, manager));
            var seen = new List<string>();
            manager.UndoManagerChanged += sender => seen.Add(manager.CanUndo + "/" + manager.CanRedo);

            manager.Undo();
            manager.Redo();
            // After Undo both directions are open; after Redo nothing is left to redo.
            Assert.Equal(new[] { "True/True", "True/False" }, seen);
        }

        [Fact]
        public void SameActionOnSameItemMerges()
        {
            var manager = new UndoManager();
            var log = new List<string>();
            manager.Register(new SetValue("A", log, manager));
            manager.Register(new SetValue("A", log, manager));
            Assert.Single(manager.UndoList);
        }
    }
}
