// Stand-in for the host: the game's network read and write extensions for hurtbox references (the game can't be had here).
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class NetworkExtensions
    {
        public static void Write(this NetworkWriter writer, HurtBoxReference hurtBoxReference)
        {
            writer.Write(hurtBoxReference.rootObject);
            writer.Write(hurtBoxReference.hurtBoxIndexPlusOne);
        }

        public static HurtBoxReference ReadHurtBoxReference(this NetworkReader reader)
            => new HurtBoxReference { rootObject = reader.ReadGameObject(), hurtBoxIndexPlusOne = reader.ReadByte() };
    }
}
