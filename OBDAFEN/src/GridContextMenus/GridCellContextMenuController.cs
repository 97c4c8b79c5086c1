using SourceGrid;
using SourceGrid.Cells.Controllers;
using System;
using System.Windows.Forms;
//클립보드 데이터 복사 필요 클래스

namespace GridContextMenus
{
    /// <summary>
    /// A single menu is shared by every cell; its Tag carries the value of the last right-clicked
    /// cell to the click handler.
    /// </summary>
    class GridCellContextMenuController : ControllerBase
    {
        //마우스 복사 메뉴 생성
        private ContextMenu copyMenu;

        public GridCellContextMenuController()
        {
            //복사 메뉴 클래스 생성
            copyMenu = new ContextMenu();
            copyMenu.MenuItems.Add("셀 데이터 복사하기", new EventHandler(OnCopyMenuClick));
        }

        public override void OnMouseUp(CellContext sender, MouseEventArgs e)
        {
            base.OnMouseUp(sender, e);
            //마우스 오른쪽 버튼 클릭시 처리 이벤트
            if (e.Button == MouseButtons.Right)
            {
                //선택된 셀의 데이터 값을 가져옴
                copyMenu.Tag = sender.Value;
                //복사 메뉴 시작
                copyMenu.Show(sender.Grid, new System.Drawing.Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Copies the value stored at the last right-click; an empty cell leaves Tag null, so the
        /// clipboard keeps its old content.
        /// </summary>
        private void OnCopyMenuClick(object sender, EventArgs e)
        {
            //선택된 셀의 데이터 값을 클립보드에 저장
            if (null != copyMenu.Tag)
                Clipboard.SetDataObject(copyMenu.Tag);
        }

    }

}
