/*
 * Event data that hands a list of changed Variable objects to handlers through the read-only
 * ChangedVariables property.
 */
using System;
using System.Collections.Generic;

namespace OBDAFEN.KeyencePlc
{
    public class DataChangedEventArgs : EventArgs
    {
        //변경된 변수 목록
        private List<Variable> changedVariables;
        public List<Variable> ChangedVariables
        {
            get { return changedVariables; }
        }
        public DataChangedEventArgs(List<Variable> vars)
        {
            // Keeps the caller's list reference without copying or a null check, so later edits to
            // that list show through ChangedVariables.
            changedVariables = vars;
        }
    }

}
