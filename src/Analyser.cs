/*
 * Base for message handlers: Analyse receives a SECS message and returns whether it was handled,
 * using the equipment and command objects injected through its properties.
 */
using SecsGem.Hsms.Core;

namespace SecsGem.Core.Application
{
    public abstract class Analyser
    {
        protected IEquipmentCommand m_equipmentCommand;
        protected SecsGemEquipment m_secsGemEquipment;

        public abstract bool Analyse(SecsMessage secsMessage);

        /// <summary>
        /// Both setters are write-once: after a non-null value is stored, later values are ignored.
        /// Because analysers are shared singletons, the first caller's objects stay in use for
        /// every later message.
        /// </summary>
        public IEquipmentCommand EquipmentCommand
        {
            get { return m_equipmentCommand; }
            set
            {
                if (null == m_equipmentCommand)
                {
                    m_equipmentCommand = value;
                }
            }
        }

        public SecsGemEquipment SecsGemEquipment
        {
            get { return m_secsGemEquipment; }
            set
            {
                if (null == m_secsGemEquipment)
                {
                    m_secsGemEquipment = value;
                }
            }
        }

        public string ModuleName { get; set; }
    }
}
