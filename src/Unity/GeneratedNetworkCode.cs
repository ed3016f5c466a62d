/*
 * Converts the game's input, damage, map, projectile and charge structs, string arrays and two
 * synced lists to and from UNet byte streams, with one static Read/Write pair per type. Each
 * reader pulls fields in exactly the order its writer pushes them. Composite types call the nested
 * pair at the same point on both sides: a player input carries a menu input, and projectiles and
 * charges carry damage data. No state is shared, and the stream position is the only link between
 * calls. A field added, removed or reordered on one side must change identically on the other, or
 * every later field is misread.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;

namespace Unity
{
    public class GeneratedNetworkCode
    {
        /// <summary>
        /// Reads six booleans in the order Up, Down, Left, Right, Confirm, Cancel, which is the
        /// order _WriteMenuInput_None writes them.
        /// </summary>
        public static MenuInput _ReadMenuInput_None(NetworkReader reader)
        {
            return new MenuInput
            {
                Up = reader.ReadBoolean(), 
                Down = reader.ReadBoolean(), 
                Left = reader.ReadBoolean(), 
                Right = reader.ReadBoolean(), 
                Confirm = reader.ReadBoolean(), 
                Cancel = reader.ReadBoolean()
            };
        }

        /// <summary>
        /// Reads the four axis floats, then the twenty-one button booleans, the packed button id
        /// and finally the nested menu input; the menu input must stay last because the writer
        /// appends it after buttonID.
        /// </summary>
        public static PlayerInput _ReadPlayerInput_None(NetworkReader reader)
        {
            return new PlayerInput
            {
                AxisX = reader.ReadSingle(), 
                AxisRawX = reader.ReadSingle(), 
                AxisY = reader.ReadSingle(), 
                AxisRawY = reader.ReadSingle(), 
                ConfirmPressed = reader.ReadBoolean(), 
                ConfirmHeld = reader.ReadBoolean(), 
                CancelPressed = reader.ReadBoolean(), 
                CancelHeld = reader.ReadBoolean(), 
                MiniMapPressed = reader.ReadBoolean(), 
                SystemMenuPressed = reader.ReadBoolean(), 
                AttackPressed = reader.ReadBoolean(), 
                AttackHeld = reader.ReadBoolean(), 
                AttackReleased = reader.ReadBoolean(), 
                DefendPressed = reader.ReadBoolean(), 
                DefendHeld = reader.ReadBoolean(), 
                DefendReleased = reader.ReadBoolean(), 
                SkillPressed = reader.ReadBoolean(), 
                SkillHeld = reader.ReadBoolean(), 
                SkillReleased = reader.ReadBoolean(), 
                Skill2Pressed = reader.ReadBoolean(), 
                Skill2Held = reader.ReadBoolean(), 
                Skill2Released = reader.ReadBoolean(), 
                CheerPressed = reader.ReadBoolean(), 
                CheerHeld = reader.ReadBoolean(), 
                CheerReleased = reader.ReadBoolean(), 
                buttonID = (int) reader.ReadPackedUInt32(), 
                MenuInput = _ReadMenuInput_None(reader)
            };
        }

        public static void _WriteMenuInput_None(NetworkWriter writer, MenuInput value)
        {
            writer.Write(value.Up);
            writer.Write(value.Down);
            writer.Write(value.Left);
            writer.Write(value.Right);
            writer.Write(value.Confirm);
            writer.Write(value.Cancel);
        }

        /// <summary>
        /// Mirror of _ReadPlayerInput_None: four floats, twenty-one booleans, then the packed id
        /// and the menu input.
        /// </summary>
        public static void _WritePlayerInput_None(NetworkWriter writer, PlayerInput value)
        {
            writer.Write(value.AxisX);
            writer.Write(value.AxisRawX);
            writer.Write(value.AxisY);
            writer.Write(value.AxisRawY);
            writer.Write(value.ConfirmPressed);
            writer.Write(value.ConfirmHeld);
            writer.Write(value.CancelPressed);
            writer.Write(value.CancelHeld);
            writer.Write(value.MiniMapPressed);
            writer.Write(value.SystemMenuPressed);
            writer.Write(value.AttackPressed);
            writer.Write(value.AttackHeld);
            writer.Write(value.AttackReleased);
            writer.Write(value.DefendPressed);
            writer.Write(value.DefendHeld);
            writer.Write(value.DefendReleased);
            writer.Write(value.SkillPressed);
            writer.Write(value.SkillHeld);
            writer.Write(value.SkillReleased);
            writer.Write(value.Skill2Pressed);
            writer.Write(value.Skill2Held);
            writer.Write(value.Skill2Released);
            writer.Write(value.CheerPressed);
            writer.Write(value.CheerHeld);
            writer.Write(value.CheerReleased);
            // The id is cast to uint for packing, so a negative id such as -1 travels as
            // 4294967295, and the reader's cast back to int restores -1.
            writer.WritePackedUInt32((uint) value.buttonID);
            _WriteMenuInput_None(writer, value.MenuInput);
        }

        /// <summary>
        /// Reads the damage fields in DamageData's declaration order; the attack type comes back
        /// from a fixed four-byte int, and the enum cast accepts any number, even one with no named
        /// AttackType member.
        /// </summary>
        public static DamageData _ReadDamageData_None(NetworkReader reader)
        {
            return new DamageData
            {
                fromServer = reader.ReadBoolean(), 
                damageSourcePlayerSlot = (int) reader.ReadPackedUInt32(), 
                type = (AttackType) reader.ReadInt32(), 
                damageAmount = (int) reader.ReadPackedUInt32(), 
                knockbackAmount = reader.ReadSingle(), 
                hurtPauseDuration = reader.ReadSingle(), 
                stunDuration = reader.ReadSingle(), 
                isFreezing = reader.ReadBoolean(), 
                knockbackDirection = reader.ReadVector2(), 
                sourcePos = reader.ReadVector2(), 
                targetPos = reader.ReadVector2(), 
                knockbackForce = reader.ReadVector2(), 
                impactPosition = reader.ReadVector3(), 
                ignoreShields = reader.ReadBoolean(), 
                ignoreIFrames = reader.ReadBoolean()
            };
        }

        /// <summary>
        /// Writes the enum as a plain Int32 but the slot and amount as packed uints, so a negative
        /// damageAmount still round-trips through the int cast on read.
        /// </summary>
        public static void _WriteDamageData_None(NetworkWriter writer, DamageData value)
        {
            writer.Write(value.fromServer);
            writer.WritePackedUInt32((uint) value.damageSourcePlayerSlot);
            writer.Write((int) value.type);
            writer.WritePackedUInt32((uint) value.damageAmount);
            writer.Write(value.knockbackAmount);
            writer.Write(value.hurtPauseDuration);
            writer.Write(value.stunDuration);
            writer.Write(value.isFreezing);
            writer.Write(value.knockbackDirection);
            writer.Write(value.sourcePos);
            writer.Write(value.targetPos);
            writer.Write(value.knockbackForce);
            writer.Write(value.impactPosition);
            writer.Write(value.ignoreShields);
            writer.Write(value.ignoreIFrames);
        }

        /// <summary>
        /// Reads x then y as packed values, so small non-negative coordinates keep the message
        /// short.
        /// </summary>
        public static MapCoordinate _ReadMapCoordinate_None(NetworkReader reader)
        {
            return new MapCoordinate
            {
                x = (int) reader.ReadPackedUInt32(), 
                y = (int) reader.ReadPackedUInt32()
            };
        }

        public static void _WriteMapCoordinate_None(NetworkWriter writer, MapCoordinate value)
        {
            writer.WritePackedUInt32((uint) value.x);
            writer.WritePackedUInt32((uint) value.y);
        }

        /// <summary>
        /// Reads the projectile header, then hands the same reader to _ReadDamageData_None, so on
        /// the wire the damage block must come right after velocity.
        /// </summary>
        public static PlayerControls.NetProjectileData _ReadNetProjectileData_PlayerControls(NetworkReader reader)
        {
            return new PlayerControls.NetProjectileData
            {
                reference = (ProjectileLogic.ProjectileRef) reader.ReadInt32(), 
                type = (ProjectileLogic.ProjectileType) reader.ReadInt32(), 
                playerOwnerSlot = (int) reader.ReadPackedUInt32(), 
                position = reader.ReadVector3(), 
                rotation = reader.ReadQuaternion(), 
                velocity = reader.ReadVector2(), 
                damageData = _ReadDamageData_None(reader)
            };
        }

        /// <summary>
        /// Writes both enum fields as Int32, then position, rotation and velocity as Vector3,
        /// Quaternion and Vector2 in that order, before the embedded damage data.
        /// </summary>
        public static void _WriteNetProjectileData_PlayerControls(NetworkWriter writer, PlayerControls.NetProjectileData value)
        {
            writer.Write((int) value.reference);
            writer.Write((int) value.type);
            writer.WritePackedUInt32((uint) value.playerOwnerSlot);
            writer.Write(value.position);
            writer.Write(value.rotation);
            writer.Write(value.velocity);
            _WriteDamageData_None(writer, value.damageData);
        }

        /// <summary>
        /// Reads a UInt16 count followed by that many strings.
        /// </summary>
        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            int length = reader.ReadUInt16();

            // A zero count returns a fresh empty array, so a null written by either writer arrives
            // as an empty array rather than as null.
            if (length == 0)
            {
                return new string[0];
            }

            var result = new string[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = reader.ReadString();
            }

            return result;
        }

        /// <summary>
        /// Writes the UInt16 count, then each string; null is written as count zero, which the
        /// reader turns into an empty array.
        /// </summary>
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }

            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i = (UInt16)(i + 1))
            {
                writer.Write(value[i]);
            }
        }

        /// <summary>
        /// Produces exactly the same bytes as _WriteArrayString_None, so _ReadArrayString_None
        /// decodes its output.
        /// </summary>
        public static void WriteStringArray(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }

            UInt16 num = (UInt16)value.Length;
            writer.Write(num);
            for (UInt16 i = 0; i < value.Length; i = (UInt16)(i + 1))
            {
                writer.Write(value[i]);
            }
        }

        /// <summary>
        /// Reads the charge fields in writer order; Source is looked up by network id on the
        /// receiving side, and DamageData is read last by the shared damage reader.
        /// </summary>
        public static SongweaverChargeManager.ChargeSpawnData _ReadChargeSpawnData_SongweaverChargeManager(NetworkReader reader)
        {
            return new SongweaverChargeManager.ChargeSpawnData
            {
                ChargeId = (int) reader.ReadPackedUInt32(), 
                ChargeType = (int) reader.ReadPackedUInt32(), 
                Source = reader.ReadGameObject(), 
                Position = reader.ReadVector2(), 
                TriggerRadius = reader.ReadSingle(), 
                TriggerLayerMask = (int) reader.ReadPackedUInt32(), 
                DamageData = _ReadDamageData_None(reader)
            };
        }

        public static void _WriteChargeSpawnData_SongweaverChargeManager(NetworkWriter writer, SongweaverChargeManager.ChargeSpawnData value)
        {
            writer.WritePackedUInt32((uint) value.ChargeId);
            writer.WritePackedUInt32((uint) value.ChargeType);
            // Source is sent as a reference to a networked object, not as its contents.
            writer.Write(value.Source);
            writer.Write(value.Position);
            writer.Write(value.TriggerRadius);
            // A layer mask that includes layer 31 is a negative int, and the uint cast here with
            // the reader's int cast still returns the same bits.
            writer.WritePackedUInt32((uint) value.TriggerLayerMask);
            _WriteDamageData_None(writer, value.DamageData);
        }

        /// <summary>
        /// Reads a UInt16 count and deserializes that many items through the list's own
        /// DeserializeItem, appending each with AddInternal; the instance is never cleared here, so
        /// any items it already holds stay in front.
        /// </summary>
        public static void _ReadStructSyncCampResults_GameSync(NetworkReader reader, GameSync.SyncCampResults instance)
        {
            ushort count = reader.ReadUInt16();

            for (ushort i = 0; i < count; i++)
            {
                instance.AddInternal(instance.DeserializeItem(reader));
            }
        }
        /// <summary>
        /// Writes Count as a UInt16, then each item in index order through SerializeItem, matching
        /// the read loop.
        /// </summary>
        public static void _WriteStructSyncCampResults_GameSync(NetworkWriter writer, GameSync.SyncCampResults value)
        {
            ushort count = (ushort)value.Count;
            writer.Write(count);
            for (ushort i = 0; i < count; i++)
            {
                value.SerializeItem(writer, value.GetItem(i));
            }
        }

        /// <summary>
        /// Uses the same count-then-items layout as the camp results list, but with the cursor
        /// list's own item serializers.
        /// </summary>
        public static void _ReadStructSyncWorldMapCursorPos_GameSync(NetworkReader reader, GameSync.SyncWorldMapCursorPos instance)
        {
            ushort count = reader.ReadUInt16();

            for (ushort i = 0; i < count; i++)
            {
                instance.AddInternal(instance.DeserializeItem(reader));
            }
        }
        /// <summary>
        /// Mirror of the cursor read: the count first, then items from index 0 upward.
        /// </summary>
        public static void _WriteStructSyncWorldMapCursorPos_GameSync(NetworkWriter writer, GameSync.SyncWorldMapCursorPos value)
        {
            ushort count = (ushort)value.Count;
            writer.Write(count);
            for (ushort i = 0; i < count; i++)
            {
                value.SerializeItem(writer, value.GetItem(i));
            }
        }

    }
}
