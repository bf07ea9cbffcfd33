/*
 * Command boxing a selected-icon value, and event data naming a changed model.
 */
using Brirelor.Common;
using System;

namespace Brirelor.Models
{
    public class ChangeSelectedIconCommand : BoxedValueType<Common.SelectedIcon>
    {
        public ChangeSelectedIconCommand(Common.SelectedIcon val) : base(val) { }
    }

    public class ModelChangedEventArgs : EventArgs
    {
        public readonly String ModelName;
        public ModelChangedEventArgs(String model)
        {
            ModelName = model;
        }
        /// <summary>
        /// Leaves ModelName null, so handlers must allow for a missing name.
        /// </summary>
        public ModelChangedEventArgs()
        {
        }
    }
}
