// Stand-in for the host: the game's SerializableEntityStateType, an entity state type kept by name (the game can't be had here).
using System;
using RoR2;

namespace EntityStates
{
    [Serializable]
    public partial struct SerializableEntityStateType
    {
        private string _typeName;
        private Type _stateType;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = null;
            _stateType = null;
            this.stateType = stateType;
        }

        // Null unless it names an EntityState type; a name is looked up when first asked for.
        public Type stateType
        {
            get => _stateType ?? EntityStateCatalog.FindStateType(_typeName);
            set
            {
                _stateType = value != null && value.IsSubclassOf(typeof(EntityState)) ? value : null;
                _typeName = _stateType?.FullName;
            }
        }
    }
}
