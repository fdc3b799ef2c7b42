/*
 * Passes a message to the E87 carrier analyser when its object type names e87, and returns false
 * for any other type.
 */
using SecsGem.Core.Application.E87;
using SecsGem.Core.ItemModel;

namespace SecsGem.Core.Application.Gem
{
    public class ObjectAnalyser : Analyser
    {
        public override bool Analyse(SecsMessage secsMessage)
        {
            Item item = secsMessage.Data;
            // The object type is the second element of the body, and it is compared in lower case,
            // so E87 also matches.
            var dataItem = item.DataItems[1];
            var objType = dataItem.GetString();
            if (objType.ToLower() == "e87")
            {
                Analyser analyser = new E87CarrierAnalyser()
                {
                    SecsGemEquipment = m_secsGemEquipment,
                    EquipmentCommand = m_equipmentCommand,
                    ModuleName = ModuleName
                };
                return analyser.Analyse(secsMessage);
            }

            return false;
        }
    }
}
