/*
 * Holds one board cell's saved state; as a struct it is copied by value into GameData.Cells, and a
 * CellType of None marks the snapshot invalid.
 */
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public struct SerializedCell
    {
        [ProtoMember(100)]
        public CellType CellType;
        [ProtoMember(200)]
        public EffectType EffectType;
        [ProtoMember(300)]
        public int AdditionalTime;
        [ProtoMember(400)]
        public bool IsEpic;
        [ProtoMember(500)]
        public int EpicLevel;
    }
}
