using SecsGem.Core.E40;
using SecsGem.Core.ItemModel;
using System;
using System.Collections.Generic;

namespace SecsGem.Core.Application.E40.Model
{
    /// <summary>
    /// E40 Process Job Carrier Slot
    /// </summary>
    public class E40ProcessJobCarrierSlot
    {
        /// <summary>
        /// Carrier Id
        /// </summary>
        public string CarrierId { get; set; }

        /// <summary>
        /// Carrier Slots
        /// </summary>
        public List<int> Slots { get; set; } = new List<int>();
    }

    /// <summary>
    /// E40ProcessJobCommand parameter
    /// </summary>
    public class E40ProcessJobCommandParameter
    {
        /// <summary>
        /// Parameter Name
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        ///  Parameter Value
        /// </summary>
        public Item ParameterValue { get; set; }
    }

    /// <summary>
    /// E40 Process Job Item
    /// </summary>
    public class E40ProcessJob
    {
        /// <summary>
        /// ObjId
        /// </summary>
        public string ObjId { get; set; }

        /// <summary>
        /// Job Type
        /// </summary>
        public string ObjType { get; } = typeof(E40ProcessJob).Name;

        /// <summary>
        /// Jobs Wait Pause Event ID
        /// </summary>
        public List<int> PauseEvent { get; set; } = new List<int>();

        /// <summary>
        /// Process Job State
        /// </summary>
        public E40ProcessJobState ProcessJobState { get; set; }

        /// <summary>
        ///  Job Material Name List
        /// </summary>
        public List<string> MetrialNameList { get; set; } = new List<string>();

        /// <summary>
        /// Material Carrier Slot Data
        /// </summary>
        public List<E40ProcessJobCarrierSlot> CarrierSlots { get; set; } = new List<E40ProcessJobCarrierSlot>();

        /// <summary>
        /// Mtl Type
        /// </summary>
        public MtlType MtlType { get; set; }

        /// <summary>
        /// Job Process Start
        /// </summary>
        public bool ProcessStart { get; set; }

        /// <summary>
        /// Recipe Method
        /// </summary>
        public E40ProcessRecipeMethod ProcessRecipeMethod { get; set; }

        /// <summary>
        /// Recipe Id
        /// </summary>
        public string RecipeId { get; set; }

        /// <summary>
        /// Recipe Variable
        /// </summary>
        public List<E40RecipeVariable> RecipeVariables { get; set; } = new List<E40RecipeVariable>();

        /// <summary>
        /// Job Created Time
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Job Start Time
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Job End Time
        /// </summary>
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// E40 Process Job Command
    /// </summary>
    public class E40ProcessJobCommand
    {
        /// <summary>
        /// Command Source Job Name
        /// </summary>
        public string ProcessJobId { get; set; }

        /// <summary>
        /// Job Command Name
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// Job Command Parameters
        /// </summary>
        public List<E40ProcessJobCommandParameter> Parameters { get; set; } = new List<E40ProcessJobCommandParameter>();
    }

    /// <summary>
    /// E40 Recipe Variable
    /// </summary>
    public class E40RecipeVariable
    {
        /// <summary>
        /// Recipe Variable Name
        /// </summary>
        public string RecipeVariableName { get; set; }

        /// <summary>
        /// RecipeVariable Item Data
        /// </summary>
        public Item RecipeVariableValue { get; set; }
    }
}
