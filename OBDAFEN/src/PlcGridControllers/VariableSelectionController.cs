using SourceGrid;
using SourceGrid.Cells.Controllers;
using System;
using OBDAFEN.KeyencePlc;

namespace PlcGridControllers
{
    class VariableSelectionController : ControllerBase
    {
        //PLC 통신을 위한 KeyenceClient 컨트롤
        private vmKeyenceClient client;

        public VariableSelectionController(vmKeyenceClient client)
        {
            //vmKeyenceClient 컨트롤 전역 선언
            this.client = client;
        }

        /// <summary>
        /// Any column of a row selects it; column 0 is always read as the name and column 1 as the
        /// address.
        /// </summary>
        public override void OnClick(CellContext sender, EventArgs e)
        {
            //기본 클릭 이벤트 처리
            base.OnClick(sender, e);

            //선택된 variable 화면 표시 처리
            int row = sender.Position.Row;
            //선택된 변수 이름 저장
            client._strSelectedVariableName = client.variableGrid[row, 0].DisplayText;
            //선택된 변수 주소 저장
            client._strAddr = client.variableGrid[row, 1].DisplayText;
            //현재 선택된 Variable 상태 표시
            client.lblSelectedVariable.Text = client._strSelectedVariableName + " - " + client._strAddr;
        }


    }
}
