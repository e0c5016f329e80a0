/*
 * Shows a sliding window of a GridCollectionCore<string> in a DataGridView. Grid column 0 holds
 * row labels, and each later grid column shows the data column to its left. The control creates
 * only as many grid rows as fit, and grid row r shows data row r plus an offset. The offset is
 * kept twice: a live value that the TrackBar and NumericUpDown edit, and a committed value. Commit
 * happens when either control is validated or loses the mouse, and it raises IndexRangeChanged and
 * redraws every cell. Edits are written back to Items, and arrow keys at the grid's edges move the
 * offset or add a column.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Drawings = PelsaVan.Drawing.Colors;

using PelsaVan;
using PelsaVan.Drawing;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Windows.Forms{
    /// <summary>
    /// The hosted DataGridView, TrackBar and NumericUpDown are built in InitializeComponent, which
    /// the constructor must run before anything that touches them, including the cell styles.
    /// </summary>
    public class MatrixGridView : UserControl{
        const int _add_once = 1;


        /// <summary>
        /// The three styles are shared by reference across all cells, so ChangeCellColor recolours
        /// every cell without visiting it. _style0 is for even data rows, _style1 for odd data
        /// rows, and _style_readonly for label cells and for cells Items reports as not writable.
        /// </summary>
        readonly DataGridViewCellStyle _style0 = new DataGridViewCellStyle();
        readonly DataGridViewCellStyle _style1 = new DataGridViewCellStyle();
        readonly DataGridViewCellStyle _style_readonly = new DataGridViewCellStyle();

        void InitializeCellStyle(){
            //それぞれのスタイルを2つ使い分けしている。通常と読み取り専用
            _style0.Alignment = DataGridViewContentAlignment.MiddleRight;
            // All three styles right-align their text, including the header styles assigned below.
            _style1.Alignment = DataGridViewContentAlignment.MiddleRight;
            _style_readonly.Alignment = DataGridViewContentAlignment.MiddleRight;

            //IndexCell(ラベルのあるセル)のスタイルを読み取り専用のものにする
            viewCore.RowHeadersDefaultCellStyle = _style_readonly;
            viewCore.ColumnHeadersDefaultCellStyle = _style_readonly;

            // Starts from white on black with a light sky blue selection; every later colour
            // change is derived from these through ChangeCellColor.
            ChangeCellColor(Color.White, Color.Black, Color.LightSkyBlue, Color.Purple);
        }


        /// <summary>
        /// 全てのセルのスタイルを変更する。
        /// </summary>
        public void ChangeCellColor(
            Nullable<Color> back = default(Nullable<Color>),
            Nullable<Color> fore = default(Nullable<Color>),

            Nullable<Color> selectionBack = default(Nullable<Color>),
            Nullable<Color> selectionFore = default(Nullable<Color>)
        ){
            // A null argument keeps the current colour, so a caller can change one colour and
            // leave the others alone, as the four Cell*Color setters do.
            _style0.BackColor = back ?? _style0.BackColor;
            _style0.ForeColor = fore ?? _style0.ForeColor;

            _style0.SelectionBackColor = selectionBack ?? _style0.SelectionBackColor;
            _style0.SelectionForeColor = selectionFore ?? _style0.SelectionForeColor;

            // The number box copies the base colours before the contrast step below, so it may end
            // up with a slightly different fore colour than the cells.
            var l5 = _index_offset_numupdown.BackColor = _style0.BackColor;
            var l6 = _index_offset_numupdown.ForeColor = _style0.ForeColor;
            var br = _style0.BackColor.GetBrightness();
            var fr = _style0.ForeColor.GetBrightness();
            var ss = _style0.BackColor.GetSaturation();
            var fs = _style0.ForeColor.GetSaturation();

            //グリッドの奇数セルのスタイルを色相をそのままに、明度を下げる。
            //グリッドの偶数セルのスタイルを0セルのスタイルと同じにする。
            //但し、選択時のスタイルは彩度bの操作を逆にする。
            const int odd_a = -32;
            // odd_a is passed as the third AddHsv component to darken odd rows. slb_b is
            // subtracted from the selection back colour's second component and added to the
            // selection fore colour's, so the selected odd cells differ from even ones in that
            // component as well.
            const int slb_b = +32;
            _style1.BackColor = _style0.BackColor.AddHsv(0, 0, odd_a);
            _style1.ForeColor = _style0.ForeColor.AddHsv(0, 0, odd_a);

            _style1.SelectionBackColor = _style0.SelectionBackColor.AddHsv(0, -slb_b, odd_a);
            _style1.SelectionForeColor = _style0.SelectionForeColor.AddHsv(0, +slb_b, odd_a);


            //IndexCellのスタイルを使いやすくする。
            const int read_a = -160;
            // read_a moves the label and read-only cells much further (-160) than odd rows (-32),
            // so they stay clearly apart from editable cells.
            const int slr_b = +32;
            _style_readonly.BackColor = _style0.BackColor.AddHsv(0, 0, read_a);
            _style_readonly.ForeColor = _style0.ForeColor.AddHsv(0, 0, read_a);
            _style_readonly.SelectionBackColor = _style0.SelectionBackColor.AddHsv(0, +slr_b, read_a);
            _style_readonly.SelectionForeColor = _style0.SelectionForeColor.AddHsv(0, +slr_b, read_a);



            //#######コントラストをとる#########

            //通常セル
            const int cont_n = 64;
            // Contrast is adjusted only after every base colour has been derived, so each fore
            // colour is compared with the final back colour it is painted on.
            _style0.ForeColor = Drawings.MakeContrast(_style0.BackColor, _style0.ForeColor, cont_n);
            _style0.SelectionForeColor = Drawings.MakeContrast(_style0.SelectionBackColor, _style0.SelectionForeColor, cont_n);
            _style1.ForeColor = Drawings.MakeContrast(_style1.BackColor, _style1.ForeColor, cont_n);
            _style1.SelectionForeColor = Drawings.MakeContrast(_style1.SelectionBackColor, _style1.SelectionForeColor, cont_n);

            //ReadOnlyセル
            const int cont_r = 192;
            // Read-only cells use the larger threshold of 192, and the selected read-only fore
            // colour also receives cont_n as a further argument.
            _style_readonly.ForeColor = Drawings.MakeContrast(_style_readonly.BackColor, _style_readonly.ForeColor, cont_r);
            _style_readonly.SelectionForeColor = Drawings.MakeContrast(_style_readonly.SelectionBackColor, _style_readonly.SelectionForeColor, cont_r, cont_n);

            //#####################
        }

        ///<summary>すべての非読み取り専用セルの色のセットです。</summary>
        public Color CellBackColor { get { return _style0.BackColor; } set{ChangeCellColor(back: value);} }

        ///<summary>すべての非読み取り専用セルの色のセットです。</summary>
        public Color CellForeColor { get { return _style0.ForeColor; } set{ChangeCellColor(fore: value);} }

        ///<summary>すべての非読み取り専用セルの色のセットです。</summary>
        public Color CellSelectionBackColor { get { return _style0.SelectionBackColor; } set{ChangeCellColor(selectionBack: value);} }

        ///<summary>すべての非読み取り専用セルの色のセットです。</summary>
        public Color CellSelectionForeColor { get { return _style0.SelectionForeColor; } set{ChangeCellColor(selectionFore: value);} }

        ///<summary>Indexのスクロールバーの表示状態です。</summary>
        public bool IsIndexControlVisible{
            // Only the trackbar's visibility is read back, so the getter assumes the setter keeps
            // both controls in step.
            get{return _index_offset_trackbar.Visible;}
            set{
                _index_offset_trackbar.Visible = value;
                _index_offset_numupdown.Visible = value;
            }
        }



        ///<summary>メインビュー(データグリッド)の右クリックメニューを設定・取得します。</summary>
        public ContextMenuStrip ViewContextMenuStrip{get{return viewCore.ContextMenuStrip;}set{viewCore.ContextMenuStrip = value;}}

        ///<summary>Indexスクロールバーの右クリックメニューを設定・取得します。</summary>
        public ContextMenuStrip IndexBarContextMenuStrip{get{return _index_offset_trackbar.ContextMenuStrip;}set{_index_offset_trackbar.ContextMenuStrip = value;}}

        ///<summary>Indexナンバーの値ボックスの右クリックメニューを設定・取得します。</summary>
        public ContextMenuStrip IndexBoxContextMenuStrip{get{return _index_offset_numupdown.ContextMenuStrip;}set{_index_offset_numupdown.ContextMenuStrip = value;}}

        /// <summary>
        /// The number of data rows the control works with is Items.ValidRowCount passed through
        /// LimitMin(4), and MaxOffset and the column-selection height are based on it.
        /// </summary>
        int ValidRowCount{get {return Items.ValidRowCount.LimitMin(4);}}
        /// <summary>
        /// The number of grid rows wanted is the rows that fit, limited by ValidRowCount, so a
        /// short collection does not get blank trailing rows.
        /// </summary>
        int VisibleRowCount{get{return this.ShowableRowCount.LimitMax(this.ValidRowCount);}}
        int ShowableRowCount{get{
            var width = viewCore.ColumnHeadersHeight;
            // The column header height (fixed at 20 and not resizable) also serves as the row
            // height, and 20 more pixels are reserved. For example, a view 244 high gives (244 -
            // 20 - 20) / 20 = 10 rows.
            return ((viewCore.Height - width - 20)/ width).LimitMin(0);
        }}

        /// <summary>
        /// The largest offset is one past the point where the last data row reaches the bottom grid
        /// row. For example, 50 valid rows and 10 grid rows give 50 + 1 - 10 = 41.
        /// </summary>
        int MaxOffset{get{return (ValidRowCount+1 - viewCore.RowCount).LimitMin(0);}}

        /// <summary>
        /// Gives the tick spacing and step for the index controls, derived from MaxOffset in base
        /// notation.
        /// </summary>
        static int ToSinglePlace(int value, int notation){
            //notationが1より大きいことを確認する
            Checker.ArgumentTrue(notation > 1);

            //値を値の絶対値にする
            value = Math.Abs(value);

            //一位に値を変換する。valueは値を割る処理を常に行っている。
            var index = 0;//一位になるまでの回数を数えるためにあるカウンタ
            // Divides down to a single leading digit and counts the divisions. For example, 345 in
            // base 10 becomes 34 (count 1) and then 3 (count 2).
            while((value / notation) > 0){
                value /= notation;
                index++;
            }

            //マイナスの値はないので、一位にしたものからnotation倍されて、何かしらの値になる。
            while((--index) > 0){
                // Multiplies back one time fewer than it divided, so 345 yields 30, 45 yields 4
                // and a single digit such as 5 is returned unchanged; 0 returns 0.
                value *= notation;
            }

            return value;
        }


        ///<summary>MatrixGridViewに表示するデータの配列の取得・設定を行います。</summary>
        public GridCollectionCore<string> Items{
            // A collection is created on first read, so Items never returns null unless null was
            // assigned through the setter.
            get{
                if(_matrix == null){
                    _matrix = new GridCollection<string>(true);
                }
                return _matrix;
            }
            set{
            	//既に値を持っている場合はこれまでと同じインスタンスを使わないので、それに合わせて処理を行う。
                if(!ReferenceEquals(_matrix, value)){
                    // For a different collection, every grid row and column is removed, including
                    // the label column. Assigning the same instance keeps them, and
                    // RestartWithoutClear runs in both cases.
                    _matrix = value;
                    while(this.viewCore.Rows.Count > 0){
                        this.viewCore.Rows.RemoveAt(0);
                    }
                    while(this.viewCore.Columns.Count > 0){
                        this.viewCore.Columns.RemoveAt(0);
                    }
                }

                //初期状態
                RestartWithoutClear();
            }
        }

        ///<summary>一切設定をクリアせず、値をもとに表示を制御し直します。</summary>
        void RestartWithoutClear(){
            //列の追加 (the first grid column is the Index column, so one more than the data columns)
            for(int index_add_head = 0, addCont = (Items.ValidColumnCount.LimitMax(10)).LimitMin(1) + 1;index_add_head < addCont;index_add_head++){
                // Passing null columnItems lets AddColumn add an empty data column to Items only
                // when Items has none left for this grid column.
                this.AddColumn(null, false);
            }

            //行の追加
            this.ViewSizeChanged(viewCore, EventArgs.Empty);
        }

        /// <summary>
        /// <para>IndexItemのイベントメソッドをセットします。</para>
        /// <para>IndexItemのスクロールバー・テキストボックスの表示を整えます。</para>
        /// </summary>
        void InitializeIndexItem(){
            //トラックバーとテキストボックスの双方向的な操作を行えるようにする

            //これからのイベント
            _index_offset_dynamic.ValueChanged += () =>{
                //トラックバーとテキストボックスの値を、_indexOffset_dynamicの値に連動させる（目盛りの数値を反転させている）
                _index_offset_trackbar.Value = (MaxOffset - _index_offset_dynamic.Value).LimitMin(_index_offset_trackbar.Minimum).LimitMax(_index_offset_trackbar.Maximum);
                _index_offset_numupdown.Value = _index_offset_dynamic.Value.LimitMin(_index_offset_numupdown.Minimum.ToInt()).LimitMax(_index_offset_numupdown.Maximum.ToInt());
            };
            // The controls raise ValueChanged only when their value actually changes, so writing
            // the live value back into them does not ping-pong between the three handlers.
            _index_offset_trackbar.ValueChanged += (_, __) => {
                _index_offset_dynamic.Value = MaxOffset - _index_offset_trackbar.Value;
            };
            _index_offset_numupdown.ValueChanged += (_, __) => {
                _index_offset_dynamic.Value = _index_offset_numupdown.Value.ToInt();
            };
            // Setting the live value here, after the handlers are attached, pushes the starting
            // position into both controls.
            _index_offset_dynamic.Value = 0;

            //###レンジの変更###
            //確定
            _index_offset.ValueChanged += () => {
                // Only a committed offset change tells listeners and redraws every cell; dragging
                // the trackbar changes just the live value.
                OnIndexRangeChanged();
                UpdateCells();
            };


            //編集完了時にEVENTHANDLERを呼び出す
            _index_offset_numupdown.Validated += ControlIndexValidated;
            _index_offset_trackbar.Validated += ControlIndexValidated;
            // Losing the mouse commits the value as well as validation does, so a drag takes
            // effect without moving the focus away.
            _index_offset_numupdown.MouseLeave += ControlIndexValidated;
            _index_offset_trackbar.MouseLeave += ControlIndexValidated;
        }
        /// <summary>
        /// 引数の値(Offset)をItemsの範囲内の数値に修正して返す。
        /// </summary>
        int ToValidIndexOffset(int before, int update){
            // Each direction applies only the bound it moves toward: a decrease goes through
            // LimitMin(0) and an increase through LimitMax(MaxOffset). An unchanged value is
            // returned as is, even when it is already outside the range.
            if(update < before){//offsetが減少するとき
                var result = update.LimitMin(0);
    			return result;
            }else if (before < update){//offsetが増加するとき
                var result = update.LimitMax(MaxOffset);
    			return result;
            }else{
                return update;
            }
        }

        void OnIndexOffsetChanged(){
            // MaxOffset changes with the row count and the grid height, so the control ranges are
            // reset on each row addition, resize and offset shift.
            _index_offset_trackbar.Maximum = MaxOffset;
            _index_offset_numupdown.Maximum = MaxOffset;

            _index_offset_trackbar.Minimum = 1;
            _index_offset_numupdown.Minimum = 0.ToDecimal();

            // The step follows the size of MaxOffset; for example, MaxOffset 345 gives a tick
            // spacing and increment of 30.
            var single = ToSinglePlace(MaxOffset, 10);
            _index_offset_trackbar.TickFrequency = single;
            _index_offset_numupdown.Increment = single;


            // Reassigning the current value makes both watchers check it against the new
            // MaxOffset. Raising the live value's change afterwards resynchronises both controls
            // with the new ranges.
            this.IndexOffset = ToValidIndexOffset(this.IndexOffset, this.IndexOffset);
            _index_offset_dynamic.OnValueChanged();
        }

        ///<summary>検証後に、テキストボックスとバーの値をIndexOffsetとして確定します。</summary>
        void ControlIndexValidated(object sender, EventArgs e){
            // The sender decides how its value is read: the number box gives the offset directly,
            // while the trackbar value is turned back from its inverted scale. Any other sender
            // leaves the committed offset unchanged.
            _index_offset.Value = sender.Cash().TypeSwitch(_index_offset.Value)
                .Case((NumericUpDown cast) => cast.Value.ToInt())
                .Case((TrackBar cast) => (MaxOffset - cast.Value))
            .Result;
        }

        /// <summary>
        /// Each watcher is built with one of these two methods, and each method checks a proposed
        /// value against that watcher's own current value.
        /// </summary>
        int _index_offset_dynamic_valid(int update){
           return ToValidIndexOffset(_index_offset_dynamic.Value, update);
        }
        int _index_offset_valid(int update){
           return ToValidIndexOffset(_index_offset.Value, update);
        }

        #region private field
        GridCollectionCore<string> _matrix;
        /// <summary>
        /// Committed row offset: cell contents, SelectionIndexRange, RefleshCell and edits all add
        /// this to the grid row index.
        /// </summary>
        readonly ValueWatcher<int> _index_offset;
        /// <summary>
        /// Live row offset that follows the trackbar and number box while they are being operated,
        /// before the value is committed.
        /// </summary>
        readonly ValueWatcher<int> _index_offset_dynamic;

        System.ComponentModel.IContainer components;
        TableLayoutPanel tableLayoutPanel0;
        DataGridView viewCore;
        TrackBar _index_offset_trackbar;
        NumericUpDown _index_offset_numupdown;
        #endregion

        public MatrixGridView(){
            // The watchers are created before InitializeComponent, because the methods they are
            // given read MaxOffset and the other watcher's value.
            _index_offset = new ValueWatcherFunc<int>(0, _index_offset_valid);
            _index_offset_dynamic = new ValueWatcherFunc<int>(0, _index_offset_dynamic_valid);

            // Styles are initialised after the controls exist, because ChangeCellColor writes to
            // the number box.
            InitializeComponent();


            //セルのスタイルを初期化する
            InitializeCellStyle();


            //行Indexを生成する
            AddColumnCore("Index").ReadOnly = true;


            //DataGridViewの背景色を変更し続ける(コントロールの色に連なる)
            BackColorChanged += (_, __) => {
                // The grid background and the trackbar follow the control's own BackColor. The
                // direct OnBackColorChanged call below applies the colour set in
                // InitializeComponent at once.
                viewCore.BackgroundColor = this.BackColor;
                _index_offset_trackbar.BackColor = this.BackColor;
            };
            OnBackColorChanged(null);


            //Indexのトラックバーと値ボックスの操作を作る。
            InitializeIndexItem();


            //初期状態
            RestartWithoutClear();
        }
        
        ///<summary>
        ///<para>	IndexItemの値を取得・設定します。</para>
        ///<para>	値を変更すると、EventHandler(indexRangeChanged)が呼ばれます。</para>
        ///</summary>
        public int IndexOffset{
            get{
                return _index_offset.Value;
            }
            set{
                // The value passes through the live watcher first, and the committed watcher then
                // takes whatever value the live one holds. This keeps both offsets equal and lets
                // only the committed change trigger the range event and the full redraw.
                this._index_offset_dynamic.Value = value;
                this._index_offset.Value = this._index_offset_dynamic.Value;
            }
        }

        ///<summary>
        ///<para>現在表示されているIndexの一番最後の列、行を(width, height)形式で取得します。</para>
        ///</summary>
        public Size IndexRange{
            //ToPointすれば、0を親としたときの表示の最大値が得られる
            get {return new Size(this.viewCore.ColumnCount - 1, this.ValidRowCount);}
        }

        ///<summary>
        ///<para>選択されているセルのIndex範囲。IndexRangeの部分集合である。</para>
        ///<para>データが入っていなくても、読み取り専用でも、取得できる。</para>
        ///</summary>
        public Rectangle SelectionIndexRange{
            get{
                // Cells are read in grid coordinates and then turned into data coordinates.
                var cells = viewCore.SelectedCells.Cast<DataGridViewCell>();
                if(!cells.Any())return Rectangle.Empty;
                // Defaults for whole-column selection: every valid row from data row 0.
                var y = 0;
                var h = this.ValidRowCount;
                var x = 1;
                // In full-column mode the rows cover every valid row from data row 0, and in
                // full-row mode the columns start after the label column.
                var w = viewCore.ColumnCount - 1;//Index列を1番目として扱う。
                if(viewCore.SelectionMode != DataGridViewSelectionMode.FullColumnSelect){
                    // The current offset turns grid rows into data rows.
                    y = cells.Min(cell => cell.RowIndex) + _index_offset.Value;
                    // For example, in cell mode with offset 10 and selected grid rows 2 to 4, y is
                    // 12 and h is 4 + 10 - 12 + 1 = 3.
                    h = cells.Max(cell => cell.RowIndex) + _index_offset.Value - y + 1;
                }
                if(viewCore.SelectionMode != DataGridViewSelectionMode.FullRowSelect){
                    // With selected grid columns 1 to 3, x is 1 and w is 3, so the result is
                    // Rectangle(0, 12, 3, 3) in data coordinates.
                    x = cells.Min(cell => cell.ColumnIndex);
                    w = cells.Max(cell => cell.ColumnIndex) - x + 1;
                }
                // With column 0 being labels, x - 1 gives the data column.
                return new Rectangle(x - 1, y, w, h);//col, rowともにデータグリッドビューとは1ずれている
            }
        }

        ///<summary>選択するセルが変わった時。の呼ばれるメソッドを設定・取得する。</summary>
        public event EventHandler SelectionIndexRangeChanged{add{viewCore.SelectionChanged += value;}remove{viewCore.SelectionChanged -= value;}}


        ///<summary>
        ///<para>	表示するIndexの数が変わった時の挙動をセットする。</para>
        ///<para>	変更は次の時</para>
        ///<para>	・列の数が変わった時</para>
        ///<para>	・行Indexを変更して、以前の表示と異なる値が表示されるように、値が確定した時。(validated)</para>
        ///<para>	・行Indexの最大値が変わった時。(結果的に、ValidRowとVisibleRowの値が変わる。)</para>
        ///</summary>
        public event Action IndexRangeChanged;
        
        
        ///<summary>
        ///<para>EventHandler(IndexItem)を呼ぶ。</para>
        ///<para>EventHandlerが空の時は何もしない。</para>
        ///</summary>
        protected void OnIndexRangeChanged(){
            // Called from AddColumnCore and from a committed offset change, and not from the
            // size-changed path.
            if(IndexRangeChanged != null)IndexRangeChanged();
        }


        ///<summary>列を追加する。</summary>
        public void AddColumn(IEnumerable<string> columnItems = null, bool readOnly = false){
        	// Items must report that it accepts another column; Checker.StateTrue is given that
        	// condition before anything is added.
        	Checker.StateTrue(this.Items.ColumnAddable);

            // The new grid column is labelled with the data column it will show, which is the
            // current ColumnCount minus one because column 0 holds labels. Only an empty grid gets
            // "Index".
            var text = viewCore.ColumnCount != 0 ? this.Items.LabelOfColumn(viewCore.ColumnCount -1) : "Index";

        	// A data column is added only when Items lacks one for this grid column. For example,
        	// 3 valid data columns and a grid of label column plus 3 gives 3 <= 3, so Items grows
        	// by one.
        	if(this.Items.ValidColumnCount <= viewCore.ColumnCount - 1){
                this.Items.AddColumn(columnItems);
            }

            var column = AddColumnCore(text);

            // Only the rows currently in the grid are filled; rows created later are filled by
            // AddShownRowFirst and AddShownRowLast.
            for(var index_row = 0;index_row < viewCore.RowCount;index_row++){
                UpdateCell(column.Index, index_row);
            }
        }

        ///<summary>行を追加する。</summary>
        public void AddRow(IEnumerable<string> rowItems = null){
        	Checker.StateTrue(this.Items.RowAddable);

            // A new row raises MaxOffset, so the index controls' ranges are refreshed right after.
            this.Items.AddRow(rowItems);
            OnIndexOffsetChanged();
        }

        /// <summary>
        /// Takes data coordinates. For example, with offset 5, data cell (0, 5) is redrawn at grid
        /// (1, 0); a data row outside the visible window is ignored by UpdateCell.
        /// </summary>
        public void RefleshCell(int colIndex, int rowIndex){
            //行と列の操作コントロールを追加した分だけずらす。
            UpdateCell(colIndex + 1, rowIndex - _index_offset.Value);
        }


        #region ###Grid###
        void UpdateCell(int column, int row){
            // Coordinates outside the current grid are ignored, so callers can pass shifted
            // positions without checking them.
            if(0 > column|| column >= viewCore.ColumnCount || 0 > row || row >= viewCore.RowCount){
                return;
            }

            var row_valid = row + _index_offset.Value;

            var col = column - 1;
            var rowCanAccess = Items.Access(col, row_valid);
            // Read and write rights come from Items for each cell. A cell without the CanWrite
            // flag is made read-only, and one without CanRead shows an empty string.
            var isAccessToReadOnly = (rowCanAccess & AccessTypes.CanWrite) == AccessTypes.NoAccess;
            if(0 <= col){
	            var value = ((rowCanAccess & AccessTypes.CanRead) == AccessTypes.NoAccess) ? "" : (Items[col, row_valid] ?? "");

                viewCore[column, row].Value = (value);
                viewCore[column, row].ReadOnly = isAccessToReadOnly;
                // The stripe follows the data row, not the grid row, so it stays with the data
                // when the offset moves rows. For example, with offset 7, grid cell (2, 3) shows
                // Items[1, 10] in _style0.
                viewCore[column, row].Style = isAccessToReadOnly ? _style_readonly : (row_valid % 2 == 0 ? _style0 : _style1);
            }else{
                // Column 0 shows the data row's label, and its read-only state and style come from
                // Items.Access with column -1.
                viewCore[column, row].Value = (Items.LabelOfRow(row_valid));
                viewCore[column, row].ReadOnly = isAccessToReadOnly;
                viewCore[column, row].Style = isAccessToReadOnly ? _style_readonly : (row_valid % 2 == 0 ? _style0 : _style1);
            }
        }

        /// <summary>
        /// A negative argument means every index on that axis: (c, -1) refreshes a column, (-1, r)
        /// a row, both negative the whole grid, and both set a single cell.
        /// </summary>
        void UpdateCells(int column = -1, int row = -1){
            if(0 <= column){
                if(0 <= row){
                    UpdateCell(column, row);
                    return;
                }
                row = 0;
                for(; row < viewCore.RowCount; row++){
                    UpdateCell(column, row);
                }
            }else{
                if(0 <= row){
                    column = 0;
                    for(; column < viewCore.ColumnCount; column++){
                        UpdateCell(column, row);
                    }
                    return;
                }
                column = 0;
                for(; column < viewCore.ColumnCount; column++){
                    row = 0;
                    for(; row < viewCore.RowCount; row++){
                        UpdateCell(column, row);
                    }
                }
            }
        }
        #endregion

        DataGridViewColumn AddColumnCore(string label, DataGridViewCell template = null){
            // Columns are built from a cell template, by default a text box cell. Label and Name
            // both take the label text, which also serves as the column header.
            var col = new DataGridViewColumn(template ?? new DataGridViewTextBoxCell());
            col.HeaderText = label;
            col.Name = label;
            viewCore.Columns.Add(col);
            // Every added grid column counts as an index range change.
            this.OnIndexRangeChanged();
            return col;
        }

        void ViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e){
            // The selection mode is switched before selecting, because DataGridView accepts column
            // selection only in FullColumnSelect mode. SelectionIndexRange also reads this mode to
            // decide which axis covers everything.
            viewCore.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
            viewCore.Columns[e.ColumnIndex].Selected = true;
        }
        void ViewRowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e){
            viewCore.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            var row = viewCore.Rows[e.RowIndex];
            // A second click on the same row header clears its selection.
            row.Selected = !row.Selected;
        }
        void ViewCellMouseDown(object sender, DataGridViewCellMouseEventArgs e){
            // Any cell press returns to single-cell selection, ending a row or column mode set by
            // a header click.
            viewCore.SelectionMode = DataGridViewSelectionMode.CellSelect;
        }


        
        
        /// <summary>Itemを実際の行列に反映させるイベントメソッドです。</summary>
        void ViewCellEndEdit(object sender, DataGridViewCellEventArgs e){
			// Grid indices are turned into data indices the same way UpdateCell turns them back:
			// column minus one, row plus the committed offset.
			var column = e.ColumnIndex;
			var row = e.RowIndex;

            //一時的に値を保存する
            var value = viewCore[column, row].Value;

            //変換する関数は、ここでは定義できない。なぜなら、ここは派生クラスの集まりでは無いからだ。
		    Items[column - 1, row + _index_offset.Value] = value == null ? "" : value.ToString();

            //暫定的に値を表示に適した状況とする
    		value = Items[column - 1, row + _index_offset.Value];

            //一時的に保存した値を表示する
    		viewCore[e.ColumnIndex, e.RowIndex].Value = value ;    	
        }

        void ViewSizeChanged(object sender, EventArgs e){
            // Rows need a column; before Items gives the first one there is nothing to lay out.
            if(viewCore.ColumnCount == 0) return;
        	// The current grid row count is compared with the count that now fits.
        	var rowCount = viewCore.RowCount;

            var tempCount = VisibleRowCount;
            // The index controls' ranges are refreshed before rows change, so MaxOffset here still
            // uses the old grid row count.
            this.OnIndexOffsetChanged();
            for (; tempCount < rowCount; rowCount--) {
                // Extra rows are removed from the bottom; for example, going from 12 rows to 10
                // that fit removes grid rows 11 and then 10.
                viewCore.Rows.RemoveAt(rowCount - 1);
            }
            if (rowCount < tempCount) {
                // New rows are added at the bottom and filled for the current offset.
                AddShownRowLast(tempCount - rowCount);
            }
        }

        void ViewKeyDownMove(object sender, KeyEventArgs e){
            if(!viewCore.Focused) return;

            var selections = viewCore.SelectedCells;
            // Only single-cell selection scrolls or grows the grid, and only when the key leaves
            // the grid's edge.
            if(selections.Count != 1) return;

            var value = selections[selections.Count - 1];
            switch(e.KeyCode) {
                case Keys.Up :
                    if(value.RowIndex != 0) return;
                    // Up on the top grid row moves the window up one data row instead of leaving
                    // the cell.
                    UpdateIndexOffset(-1);
                    break;
                case Keys.Down :
                    if(value.RowIndex != viewCore.RowCount - 1) return;
                    UpdateIndexOffset(+1);
                    break;
                case Keys.Right :
                    if(value.ColumnIndex != viewCore.ColumnCount - 1) return;
                    if(!Items.ColumnAddable) return;
                    // Right in the last column adds a column when Items allows one, then scrolls
                    // so the new column is fully in view.
                    this.AddColumn(null, false);
                    var index = this.ShownMaxColumnIndex();
                    if(0 <= index){
                    	viewCore.FirstDisplayedScrollingColumnIndex = index;
                    }
                    break;
                default :break;
            }
        }
        
        int ShownMaxColumnIndex(){
            // The space available for scrolling columns is the grid width without the row header
            // column.
            var width = viewCore.Width - viewCore.RowHeadersWidth;

            // Columns are walked from the last one back, taking the width each one uses while the
            // space stays non-negative. For example, with 200 pixels and widths 60, 60, 60, 50
            // from the end, the rest goes 140, 80, 20, -30, so the third column from the end is
            // returned. If the last column alone does not fit, -1 is returned.
            var value = viewCore.Columns.Cast<DataGridViewColumn>()
                .Reverse()
                .TakeWhile(col => (width -= col.Width) >= 0)
                .Select(col => col.Index)
                .LastOrDefault(-1)
            ;

            return value;
        }
        
        /// <summary>viewのRowを編集して、見え方を更新する。</summary>
        void UpdateIndexOffset(int indexOffsetMove){
            //Updateが発生しない、つまりindexOffset_newが取り得る値がない
            if(indexOffsetMove == 0){
                return;
            }


            //indexOffset_ifNotDynamic + indexOffsetMoveになる。
            //ProのRowContentたちの位置を(+-)moveする。
            var removeCount = -indexOffsetMove;
            // By default a move of +1 removes one row from the top and appends one at the bottom,
            // and -1 does the reverse; the signs of these counts choose which end is trimmed.
            var shiftCount = indexOffsetMove;
            var addCount = indexOffsetMove;

            //0行目だったりしてデータグリッドが縮んでいる場合
            var def = this.ShowableRowCount - viewCore.RowCount;
            if(0 < def && 0 < addCount){
                // When the grid has fewer rows than fit (def > 0), a downward move first fills
                // that gap. For example, def 2 and move 1 make addCount 0: the offset stays put
                // and a row is appended at the bottom.
                addCount = (addCount - def).LimitMin(0);
                removeCount = -addCount;
            }


            //0行目にして無い場合とはここで区別ができる
            if(IndexOffset + addCount < 0){
                // Stops the offset going below 0. For example, at offset 0 a move of -1 gives
                // LimitMin(-1, 0), so every count becomes 0 and nothing moves.
                var val = addCount.LimitMin(-IndexOffset);//0行未満に表示行が行かないための、表示行が追加される限度数
                removeCount = -val;
                shiftCount = val;
                addCount = val;
            }


            //顕示状態が変化した後の取得用
            _index_offset_dynamic.Value += addCount;
            //確定された結果も変更
            _index_offset.DoOffEventTask(()=>{
                _index_offset.Value = _index_offset_dynamic.Value;
            });
            // Nothing else to do when no rows need to move.
            if(removeCount == 0 && shiftCount == 0){
                return;
            }
            while(0 > removeCount){//追加できなくなるまで行を消す
                // Dropping top rows shifts the remaining rows up; their contents already match the
                // new offset, so only the new rows need filling.
                viewCore.Rows.RemoveAt(0);
                removeCount++;
            }

            while(0 > shiftCount){
                viewCore.Rows.RemoveAt(viewCore.RowCount - 1);
                shiftCount++;
            }

            //消してしまった行を新しく追加する
            AddShownRowFirst(removeCount);
            // Only the newly created rows are filled, using the offset already updated above.
            AddShownRowLast(shiftCount);

            // The index controls' ranges are refreshed, then the live value is raised again so
            // both controls show the new offset.
            OnIndexOffsetChanged();

            //表示を更新する
            _index_offset_dynamic.OnValueChanged();
        }

        #region edit rows
        void AddShownRowFirst(int count){
            if(0 >= count)return;
            // Inserting count rows at index 0 pushes existing rows down by count, so rows 0 to
            // count - 1 are the ones to fill.
            viewCore.Rows.Insert(0, count);
            for(var index = 0;index < count;++index){
                UpdateCells(row:index);
            }
        }
        void AddShownRowLast(int count){
            if(0 >= count)return;
            // The old count is the index of the first appended row, so the loop fills only the new
            // rows.
            var index = viewCore.RowCount;
            viewCore.Rows.Add(count);
            for (; index < viewCore.RowCount; index++) {
                UpdateCells(row:index);
            }
        }
        #endregion

        protected override void Dispose(bool disposing){
            // The components container is created only by code that needs it, so it may be null
            // here.
            if(disposing && components != null){
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: the grid fills the wide left column across both rows. The number box sits in the
        /// 30-pixel top row of the 60-pixel right column, and the trackbar sits below it. User row
        /// adding and deleting is off, so grid rows change only through this control's own methods.
        /// </summary>
        void InitializeComponent(){
            this.tableLayoutPanel0 = new TableLayoutPanel();
            this.viewCore = new DataGridView();
            this._index_offset_trackbar = new TrackBar();
            this._index_offset_numupdown = new NumericUpDown();
            this.tableLayoutPanel0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewCore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._index_offset_trackbar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._index_offset_numupdown)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel0
            // 
            this.tableLayoutPanel0.ColumnCount = 2;
            this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanel0.Controls.Add(this.viewCore, 0, 0);
            this.tableLayoutPanel0.Controls.Add(this._index_offset_trackbar, 1, 1);
            this.tableLayoutPanel0.Controls.Add(this._index_offset_numupdown, 1, 0);
            this.tableLayoutPanel0.Dock = DockStyle.Fill;
            this.tableLayoutPanel0.Location = new Point(0, 0);
            this.tableLayoutPanel0.Name = "tableLayoutPanel0";
            this.tableLayoutPanel0.RowCount = 2;
            this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel0.Size = new Size(250, 250);
            this.tableLayoutPanel0.TabIndex = 0;
            // 
            // viewCore
            // 
            this.viewCore.AllowUserToAddRows = false;
            this.viewCore.AllowUserToDeleteRows = false;
            this.viewCore.AllowUserToResizeRows = false;
            this.viewCore.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.viewCore.BackgroundColor = Color.Black;
            this.viewCore.CellBorderStyle = DataGridViewCellBorderStyle.Sunken;
            this.viewCore.ColumnHeadersHeight = 20;
            this.viewCore.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.viewCore.Cursor = Cursors.Cross;
            this.viewCore.Dock = DockStyle.Fill;
            this.viewCore.GridColor = SystemColors.ControlLight;
            this.viewCore.Location = new Point(3, 3);
            this.viewCore.Name = "matrixGridView";
            this.viewCore.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.tableLayoutPanel0.SetRowSpan(this.viewCore, 2);
            this.viewCore.RowTemplate.Height = 21;
            this.viewCore.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.viewCore.Size = new Size(184, 244);
            this.viewCore.TabIndex = 0;
            this.viewCore.CellEndEdit += new DataGridViewCellEventHandler(this.ViewCellEndEdit);
            this.viewCore.CellMouseDown += new DataGridViewCellMouseEventHandler(this.ViewCellMouseDown);
            this.viewCore.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.ViewColumnHeaderMouseClick);
            this.viewCore.RowHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.ViewRowHeaderMouseClick);
            this.viewCore.SizeChanged += new EventHandler(this.ViewSizeChanged);
            this.viewCore.KeyDown += new KeyEventHandler(this.ViewKeyDownMove);
            // 
            // _index_offset_trackbar
            // 
            this._index_offset_trackbar.Cursor = Cursors.SizeNS;
            this._index_offset_trackbar.Dock = DockStyle.Right;
            this._index_offset_trackbar.Location = new Point(202, 33);
            this._index_offset_trackbar.Name = "dataIndexBar";
            this._index_offset_trackbar.Orientation = Orientation.Vertical;
            this._index_offset_trackbar.Size = new Size(45, 214);
            this._index_offset_trackbar.TabIndex = 2;
            this._index_offset_trackbar.TickStyle = TickStyle.TopLeft;
            // 
            // _index_offset_numupdown
            // 
            this._index_offset_numupdown.Dock = DockStyle.Bottom;
            this._index_offset_numupdown.Location = new Point(193, 8);
            this._index_offset_numupdown.Name = "dataIndexBox";
            this._index_offset_numupdown.Size = new Size(54, 19);
            this._index_offset_numupdown.TabIndex = 1;
            // 
            // MatrixGridView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.Controls.Add(this.tableLayoutPanel0);
            this.Name = "MatrixGridView";
            this.Size = new Size(250, 250);
            this.tableLayoutPanel0.ResumeLayout(false);
            this.tableLayoutPanel0.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewCore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._index_offset_trackbar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._index_offset_numupdown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
