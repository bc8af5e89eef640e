/*
 * Keeps a linear undo and redo history of UndoAction objects and exposes both lists as observable
 * collections. Register appends new actions and discards the redo history, and it adds nothing
 * when the action reports it can merge with the newest undo entry. Undo and Redo each move one
 * action between the two lists and call its Commit in between. The manager switches itself off
 * during Commit, so Register calls made at that time are not recorded, and it raises
 * UndoManagerChanged after each registration or move. The first instance constructed becomes the
 * static Current unless Current is already set.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeTro.Utilities
{
    public class UndoManager
    {
        #region 静态属性
        /// <summary>
        /// Shared default instance; the first constructor call fills it, and the setter can replace
        /// it.
        /// </summary>
        private static UndoManager s_current;
        /// <summary>
        /// 获取或设置撤销管理器
        /// </summary>
        public static UndoManager Current
        {
            get { return s_current; }
            set { s_current = value; }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Backing delegate for the explicit event accessors, so the methods below can check it for
        /// null and invoke it directly.
        /// </summary>
        private event UndoManagerChangedEvent _undoManagerChanged;
        /// <summary>
        /// 撤销管理器改变事件
        /// </summary>
        public event UndoManagerChangedEvent UndoManagerChanged
        {
            add
            {
                _undoManagerChanged += value;
            }
            remove
            {
                _undoManagerChanged -= value;
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// The end of the undo list is the newest action, and the front of the redo list is the
        /// most recently undone one.
        /// </summary>
        private ObservableCollection<UndoAction> _undos = new ObservableCollection<UndoAction>();
        private ObservableCollection<UndoAction> _redos = new ObservableCollection<UndoAction>();
        /// <summary>
        /// Single switch behind both IsEnable and IsEnabled; while it is false, Register ignores
        /// actions and CanUndo and CanRedo report false.
        /// </summary>
        private bool _isEnable = true;
        /// <summary>
        /// 获取或设置撤销管理器是否可用
        /// </summary>
        public bool IsEnable
        {
            get { return _isEnable; }
            set { _isEnable = value; }
        }
        /// <summary>
        /// 获取或设置撤销管理器是否可用
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnable; }
            set { _isEnable = value; }
        }
        /// <summary>
        /// 获取撤销项
        /// </summary>
        public ObservableCollection<UndoAction> UndoList
        {
            get { return _undos; }
        }
        /// <summary>
        /// 获取重做项
        /// </summary>
        public ObservableCollection<UndoAction> RedoList
        {
            get { return _redos; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 定义撤销管理器
        /// </summary>
        public UndoManager()
        {
            // Later instances leave Current unchanged.
            if (s_current == null)
            {
                s_current = this;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 是否可以执行撤销
        /// </summary>
        public bool CanUndo
        {
            get { return IsEnable && _undos.Count > 0; }
        }
        /// <summary>
        /// 是否可以执行重做
        /// </summary>
        public bool CanRedo
        {
            get { return IsEnable && _redos.Count > 0; }
        }
        /// <summary>
        /// 增加撤销项
        /// </summary>
        /// <param name="action"></param>
        public void Register(UndoAction action)
        {
            if (IsEnable)
            {
                // A newly registered action makes the old redo history unreachable, so that
                // history is dropped first.
                this._redos.Clear();
                // Nothing is added when CanMerge against the newest entry returns true, but the
                // change event is still raised.
                if ((this._undos.Count == 0) || !action.CanMerge(this._undos[this._undos.Count - 1]))
                {
                    this._undos.Add(action);
                }
                if (_undoManagerChanged != null)
                {
                    _undoManagerChanged(this);
                }
            }
        }
        /// <summary>
        /// 执行撤销
        /// </summary>
        /// <returns></returns>
        public object[] Undo()
        {
            if (this.CanUndo)
            {
                // Turned off while Commit runs, so a Register call made during Commit neither
                // records an action nor clears the redo list.
                this._isEnable = false;
                UndoAction item = this._undos[this._undos.Count - 1];
                this._undos.RemoveAt(this._undos.Count - 1);
                item.Commit();
                // Inserting at index 0 puts the newest undone item where Redo takes it next; with
                // undos [A,B,C], two undos leave redos [B,C], and Redo then restores undos [A,B].
                this._redos.Insert(0, item);
                // The flag is set again before listeners run, so they see CanUndo and CanRedo as
                // they now stand.
                this._isEnable = true;
                if (_undoManagerChanged != null)
                {
                    _undoManagerChanged(this);
                }
                return item.Items;
            }
            // Reached when the list is empty and also when the manager is disabled, since CanUndo
            // checks both.
            throw new InvalidOperationException("Undo stack empty");
        }
        /// <summary>
        /// 执行重做
        /// </summary>
        /// <returns></returns>
        public object[] Redo()
        {
            if (this.CanRedo)
            {
                this._isEnable = false;
                UndoAction item = this._redos[0];
                this._redos.RemoveAt(0);
                item.Commit();
                // Appending makes the item the newest undo entry again, so the next Undo picks it
                // first.
                this._undos.Add(item);
                this._isEnable = true;
                if (_undoManagerChanged != null)
                {
                    _undoManagerChanged(this);
                }
                return item.Items;
            }
            throw new InvalidOperationException("Redo stack empty");
        }
        /// <summary>
        /// 清空撤销和重做项
        /// </summary>
        public void Clear()
        {
            // Neither list change raises UndoManagerChanged; only observers of the collections see
            // it.
            this.UndoList.Clear();
            this.RedoList.Clear();
        }

        /// <summary>
        /// 开始定义撤销分组
        /// </summary>
        public void BeginUndoGrouping()
        {

        }
        /// <summary>
        /// 结束定义撤销分组
        /// </summary>
        public void EndUndoGrouping()
        {

        }
        #endregion
    }
}
