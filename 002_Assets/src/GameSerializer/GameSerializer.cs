/*
 * Serializes and deserializes a fixed set of game-save types with protobuf-net through hand-coded
 * routines instead of reflection. The knownTypes table gives each type an integer key, GetKeyImpl
 * turns a Type into that key, and the Serialize and Deserialize overrides switch on the key to
 * reach a typed Write or Read overload. Each Write emits a field header and value for every member
 * that is not at its default, and nests messages, dictionary entries and cells inside
 * length-delimited sub-items. Each Read loops over field headers, dispatches on the field number,
 * skips numbers it does not know and merges into whatever instance it was handed. Enum members are
 * mapped one by one to fixed wire integers in both directions, so each mapping exists in several
 * places that must stay in step.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

namespace GameSerializer;

/// <summary>
/// A TypeModel whose per-type logic is all static, so every instance behaves the same and holds no
/// state of its own. Field numbers used here (for example 25, 50, 55, 100 for GameData) form the
/// wire contract, and changing one makes previously written data unreadable for that member.
/// </summary>
public sealed class GameModelSerializer : TypeModel
{
    /// <summary>
    /// Empty because all lookup data lives in the static knownTypes array and all routines are
    /// static.
    /// </summary>
    public GameModelSerializer()
    {
    }

    /// <summary>
    /// The position of each type in this array is its key. GetKeyImpl returns the index, and the
    /// Serialize and Deserialize switches hard-code the same indices: GameData is 0, PlayerModel is
    /// 1, and so on up to EffectType at 11. Inserting or reordering entries shifts every later key,
    /// so both switches must be updated along with the array.
    /// </summary>
    private static readonly Type[] knownTypes = new Type[]
    {
        typeof(GameModel.GameData),
        typeof(GameModel.PlayerModel),
        typeof(GameModel.ScoreData),
        typeof(GameModel.ScoreRow),
        typeof(GameModel.SerializedCell),
        typeof(GameModel.GameType),
        typeof(KeyValuePair<GameModel.EffectType, Int32>),
        typeof(KeyValuePair<Int32, Int32>),
        typeof(KeyValuePair<GameModel.GameType, GameModel.GameData>),
        typeof(KeyValuePair<GameModel.GameType, GameModel.ScoreData>),
        typeof(GameModel.CellType),
        typeof(GameModel.EffectType)
    };

    /// <summary>
    /// Lazily creates the target of a Read. If the caller passed an instance, that instance is
    /// returned untouched, which is how Read merges into existing objects. Otherwise a new T is
    /// built with its parameterless constructor and announced to the reader through NoteObject. The
    /// class constraint means only reference types come through here.
    /// </summary>
    private static T EnsureCreated<T>(T obj, ProtoReader reader) where T : class, new()
    {
        // Only a null target triggers creation. A non-null target keeps every member the stream
        // does not mention.
        if (obj == null)
        {
            obj = new T();
            // NoteObject is called just once per new object, at the moment of creation, and never
            // for instances the caller supplied.
            ProtoReader.NoteObject(obj, reader);
        }
        // Returned so callers can write obj = EnsureCreated(obj, reader) and keep using the same
        // instance on later fields of the loop.
        return obj;
    }

    /// <summary>
    /// Writes a GameData as a sequence of fields. Scalars and the enum are written only when they
    /// differ from zero or None, dictionary entries and cells are written one sub-message each, and
    /// null collections produce no bytes at all.
    /// </summary>
    private static void Write(GameModel.GameData obj, ProtoWriter writer)
    {
        // Only the exact GameData type is accepted. An instance of a derived type raises through
        // ThrowUnexpectedSubtype before anything is written.
        if (obj.GetType() != typeof(GameModel.GameData)) TypeModel.ThrowUnexpectedSubtype(typeof(GameModel.GameData), obj.GetType());
        // The same local num is reused for every Int32 member below.
        int num = obj.GameId;
        // A zero is not written. On reading, an absent field leaves the target unchanged: merging
        // into an existing GameData whose GameId is 7 keeps 7 when the writer had 0.
        if (num != 0)
        {
            // Field 25, varint. The field numbers are spaced apart (25, 50, 55, 100 …) and must
            // match the cases in the GameData Read.
            ProtoWriter.WriteFieldHeader(25, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        GameModel.GameType gameType = obj.GameType;
        // Holds the value being mapped. The chain compares by member name, so the wire number
        // comes from this chain and not from the enum's underlying value.
        GameModel.GameType gameType2;
        // None is omitted like any other default. Inside this block the None branch cannot match,
        // but the full chain keeps the member-to-number table complete.
        if (gameType != GameModel.GameType.None)
        {
            // The header is written before the value is checked against the known members, so an
            // unknown member throws after the header is already in the output.
            ProtoWriter.WriteFieldHeader(50, WireType.Variant, writer);
            gameType2 = gameType;
            if (gameType2 == GameModel.GameType.None)
            {
                ProtoWriter.WriteInt32(0, writer);
            }
            else if (gameType2 == GameModel.GameType.Classic)
            {
                // Classic is written as 1, and the following branches continue up to Puzzle as 7.
                // The Read for field 50 decodes with the same table.
                ProtoWriter.WriteInt32(1, writer);
            }
            else if (gameType2 == GameModel.GameType.AgainstPhone)
            {
                ProtoWriter.WriteInt32(2, writer);
            }
            else if (gameType2 == GameModel.GameType.Endless)
            {
                ProtoWriter.WriteInt32(3, writer);
            }
            else if (gameType2 == GameModel.GameType.Timed)
            {
                ProtoWriter.WriteInt32(4, writer);
            }
            else if (gameType2 == GameModel.GameType.Blitz)
            {
                ProtoWriter.WriteInt32(5, writer);
            }
            else if (gameType2 == GameModel.GameType.Lazy)
            {
                ProtoWriter.WriteInt32(6, writer);
            }
            else if (gameType2 == GameModel.GameType.Puzzle)
            {
                ProtoWriter.WriteInt32(7, writer);
            }
            else
            {
                // Reached for a GameType value that is not one of the eight listed members, for
                // example an integer cast to the enum. Adding a member to the enum without adding
                // a branch here and in every Read chain makes writing that member fail.
                ProtoWriter.ThrowEnumException(writer, gameType2);
            }
        }
        // GameVersionCode uses field 55, directly after GameType's 50.
        num = obj.GameVersionCode;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(55, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // Level is field 100, the same number ScoreRow uses for its own Level.
        num = obj.Level;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(100, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // Score is the only Int64 member in GameData. It is still a varint, so the Read side must
        // use ReadInt64 or large scores would be truncated.
        Int64 num2 = obj.Score;
        if (num2 != 0L)
        {
            // Field 200, varint, written with WriteInt64.
            ProtoWriter.WriteFieldHeader(200, WireType.Variant, writer);
            ProtoWriter.WriteInt64(num2, writer);
        }

        // Swaps is field 300, again matching ScoreRow's numbering.
        num = obj.Swaps;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(300, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // Each dictionary entry is written as its own field-400 sub-message holding key and value.
        // A null or empty dictionary writes nothing, and entries appear in the dictionary's
        // enumeration order.
        Dictionary<GameModel.EffectType, Int32> dictionary = obj.EffectCount;
        if (dictionary != null)
        {
            // The struct enumerator is driven by hand and disposed in the finally block so it is
            // released even if a Write throws.
            Dictionary<GameModel.EffectType, Int32>.Enumerator enumerator = dictionary.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<GameModel.EffectType, Int32> current = enumerator.Current;
                    // Length-delimited header; the entry body follows inside the sub-item opened
                    // next.
                    ProtoWriter.WriteFieldHeader(400, WireType.String, writer);
                    // The token must be passed to EndSubItem on the same writer after the body,
                    // which is where the sub-item is closed. Every StartSubItem in this class is
                    // paired this way.
                    SubItemToken token = ProtoWriter.StartSubItem(null, writer);
                    // Resolves to the KeyValuePair<EffectType, Int32> overload, which always
                    // writes both the key and the count.
                    Write(current, writer);
                    ProtoWriter.EndSubItem(token, writer);
                }
            }
            finally
            {
                (enumerator as IDisposable).Dispose();
            }
        }
        // Same layout as EffectCount but under field 450, with integer keys. The integer-pair
        // Write always writes both numbers, including zeros.
        Dictionary<Int32, Int32> dictionary2 = obj.AdditionalTimeCount;
        if (dictionary2 != null)
        {
            Dictionary<Int32, Int32>.Enumerator enumerator2 = dictionary2.GetEnumerator();
            try
            {
                while (enumerator2.MoveNext())
                {
                    // Each entry becomes one field-450 sub-message.
                    KeyValuePair<Int32, Int32> current2 = enumerator2.Current;
                    ProtoWriter.WriteFieldHeader(450, WireType.String, writer);
                    SubItemToken token2 = ProtoWriter.StartSubItem(null, writer);
                    Write(current2, writer);
                    ProtoWriter.EndSubItem(token2, writer);
                }
            }
            finally
            {
                (enumerator2 as IDisposable).Dispose();
            }
        }
        // A Single is written as 4 fixed bytes (Fixed32) rather than a varint. Negative zero
        // compares equal to 0f and is therefore skipped, while NaN compares unequal and is
        // written.
        Single num3 = obj.PlayTime;
        if (num3 != 0f)
        {
            // WireType.Fixed32 must match the ReadSingle call on the Read side.
            ProtoWriter.WriteFieldHeader(500, WireType.Fixed32, writer);
            ProtoWriter.WriteSingle(num3, writer);
        }

        // Every array element is written, even one whose members are all at their defaults (it
        // yields an empty sub-message). This keeps the cell count and order intact, which the Read
        // relies on when it rebuilds the array by appending.
        GameModel.SerializedCell[] cells = obj.Cells;
        if (cells != null)
        {
            GameModel.SerializedCell[] array = cells;
            // Order on the wire equals array order, and Read rebuilds the array in the order the
            // sub-messages arrive.
            for (int i = 0; i < array.Length; i++)
            {
                GameModel.SerializedCell obj2 = array[i];
                // Repeated field 700, one header per cell; cells are never packed.
                ProtoWriter.WriteFieldHeader(700, WireType.String, writer);
                SubItemToken token3 = ProtoWriter.StartSubItem(null, writer);
                // Uses the SerializedCell overload, which writes only the members that differ from
                // their defaults.
                Write(obj2, writer);
                ProtoWriter.EndSubItem(token3, writer);
            }
        }
    }

    /// <summary>
    /// Reads GameData fields until ReadFieldHeader returns 0, which marks the end of the enclosing
    /// sub-item or stream. Each recognised field is applied to obj, created on first need. The
    /// finished instance is returned, so callers must use the return value rather than the
    /// argument.
    /// </summary>
    private static GameModel.GameData Read(GameModel.GameData obj, ProtoReader reader)
    {
        // Decoded GameType value, declared once for the whole loop and overwritten each time field
        // 50 appears.
        GameModel.GameType gameType = GameModel.GameType.None;
        Int32 fieldNumber;
        // Fields may arrive in any order and may repeat. For a scalar, a repeat overwrites the
        // earlier value; for a collection, a repeat appends to it.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            // The nested ifs act as a switch on field number, with the innermost else handling all
            // unknown numbers.
            if (fieldNumber != 25)
            {
                if (fieldNumber != 50)
                {
                    if (fieldNumber != 55)
                    {
                        if (fieldNumber != 100)
                        {
                            if (fieldNumber != 200)
                            {
                                if (fieldNumber != 300)
                                {
                                    if (fieldNumber != 400)
                                    {
                                        if (fieldNumber != 450)
                                        {
                                            if (fieldNumber != 500)
                                            {
                                                if (fieldNumber != 700)
                                                {
                                                    // An unknown field is skipped using its own wire
                                                    // type. The object is still created, so a message
                                                    // holding only unknown fields yields an empty
                                                    // GameData rather than null.
                                                    obj = EnsureCreated(obj, reader);
                                                    reader.SkipField();
                                                }
                                                else
                                                {
                                                    // gameData and obj refer to the same instance,
                                                    // created here if this is the first field seen.
                                                    GameModel.GameData gameData = obj = EnsureCreated(obj, reader);
                                                    // Cells from the existing array are kept and new
                                                    // ones are appended after them.
                                                    GameModel.SerializedCell[] array = gameData.Cells;
                                                    // Example: an existing array of 2 cells plus 3
                                                    // incoming sub-messages gives a list, and then an
                                                    // array, of 5 with the old cells first.
                                                    List<GameModel.SerializedCell> list = (array == null) ? new List<GameModel.SerializedCell>() : new List<GameModel.SerializedCell>(array);
                                                    do
                                                    {
                                                        // Each cell is its own length-delimited sub-item.
                                                        // StartSubItem limits the nested Read to that cell's
                                                        // bytes, and EndSubItem closes it.
                                                        SubItemToken token3 = ProtoReader.StartSubItem(reader);
                                                        // Each cell starts from default(SerializedCell), and
                                                        // only the fields present in the stream are filled
                                                        // in.
                                                        list.Add(Read(default(GameModel.SerializedCell), reader));
                                                        ProtoReader.EndSubItem(token3, reader);
                                                    } while (reader.TryReadFieldHeader(fieldNumber));
                                                    // A fresh array is built on every run; the previous
                                                    // Cells array is not modified.
                                                    GameModel.SerializedCell[] array2 = list.ToArray();
                                                    // ToArray never returns null, so Cells is always
                                                    // replaced by the combined array.
                                                    if (array2 != null) { gameData.Cells = array2; }
                                                }
                                            }
                                            else
                                            {
                                                (obj = EnsureCreated(obj, reader)).PlayTime = reader.ReadSingle();
                                            }
                                        }
                                        else
                                        {
                                            // Merges field-450 entries into AdditionalTimeCount.
                                            GameModel.GameData gameData2 = obj = EnsureCreated(obj, reader);
                                            // Existing entries are kept; the local keeps the
                                            // original reference so the code can later tell
                                            // whether a new dictionary was created.
                                            Dictionary<int, int> dictionary = gameData2.AdditionalTimeCount;
                                            Dictionary<int, int> dictionary2 = dictionary;
                                            if (dictionary == null)
                                            {
                                                // A new dictionary is created only when the property
                                                // was null.
                                                dictionary = new Dictionary<int, int>();
                                            }
                                            // Consumes a run of consecutive field-450
                                            // sub-messages.
                                            do
                                            {
                                                // Each entry starts at key 0, value 0, so an entry
                                                // with a missing field contributes a zero in its
                                                // place.
                                                KeyValuePair<Int32, Int32> item = default(KeyValuePair<Int32, Int32>);
                                                KeyValuePair<Int32, Int32> item2 = item;
                                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                                KeyValuePair<Int32, Int32> keyValuePair = Read(item2, reader);
                                                ProtoReader.EndSubItem(token, reader);
                                                // Dictionary.Add throws ArgumentException on a
                                                // duplicate key, whether the duplicate is in the
                                                // stream or already in the existing dictionary.
                                                dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                                            } while (reader.TryReadFieldHeader(fieldNumber));
                                            // If the property already held a dictionary, entries
                                            // were added to it in place and no assignment is
                                            // needed; only a newly created dictionary is written
                                            // back to the property.
                                            Dictionary<int, int> dictionary3 = (dictionary2 == dictionary) ? null : dictionary;
                                            if (dictionary3 != null) { gameData2.AdditionalTimeCount = dictionary3; }
                                        }
                                    }
                                    else
                                    {
                                        // Same merge pattern for EffectCount (field 400), with
                                        // EffectType keys decoded through the pair Read.
                                        GameModel.GameData gameData3 = obj = EnsureCreated(obj, reader);
                                        // The original reference is kept in dictionary5 for the
                                        // identity test after the loop.
                                        Dictionary<GameModel.EffectType, Int32> dictionary4 = gameData3.EffectCount;
                                        Dictionary<GameModel.EffectType, Int32> dictionary5 = dictionary4;
                                        if (dictionary4 == null)
                                        {
                                            // Created only when EffectCount was null.
                                            dictionary4 = new Dictionary<GameModel.EffectType, Int32>();
                                        }
                                        do
                                        {
                                            // Starts each entry at default, which is key
                                            // EffectType's default and count 0.
                                            KeyValuePair<GameModel.EffectType, Int32> item3 = default(KeyValuePair<GameModel.EffectType, Int32>);
                                            KeyValuePair<GameModel.EffectType, Int32> item4 = item3;
                                            SubItemToken token2 = ProtoReader.StartSubItem(reader);
                                            KeyValuePair<GameModel.EffectType, Int32> keyValuePair2 = Read(item4, reader);
                                            ProtoReader.EndSubItem(token2, reader);
                                            // A duplicate EffectType key throws ArgumentException
                                            // from Add.
                                            dictionary4.Add(keyValuePair2.Key, keyValuePair2.Value);
                                        } while (reader.TryReadFieldHeader(fieldNumber));
                                        // Assigns back only a dictionary created here; an existing
                                        // one was filled in place.
                                        Dictionary<GameModel.EffectType, Int32> dictionary6 = (dictionary5 == dictionary4) ? null : dictionary4;
                                        if (dictionary6 != null) { gameData3.EffectCount = dictionary6; }
                                    }
                                }
                                else
                                {
                                    (obj = EnsureCreated(obj, reader)).Swaps = reader.ReadInt32();
                                }
                            }
                            else
                            {
                                (obj = EnsureCreated(obj, reader)).Score = reader.ReadInt64();
                            }
                        }
                        else
                        {
                            (obj = EnsureCreated(obj, reader)).Level = reader.ReadInt32();
                        }
                    }
                    else
                    {
                        (obj = EnsureCreated(obj, reader)).GameVersionCode = reader.ReadInt32();
                    }
                }
                else
                {
                    // Field 50: the varint is mapped back to a GameType with the table the Write
                    // uses, 0 for None up to 7 for Puzzle.
                    GameModel.GameData gameData4 = obj = EnsureCreated(obj, reader);
                    // Read as a plain Int32; the enum's underlying values play no part in
                    // decoding.
                    Int32 enumValue = reader.ReadInt32();
                    if (enumValue != 0)
                    {
                        if (enumValue != 1)
                        {
                            if (enumValue != 2)
                            {
                                if (enumValue != 3)
                                {
                                    if (enumValue != 4)
                                    {
                                        if (enumValue != 5)
                                        {
                                            if (enumValue != 6)
                                            {
                                                if (enumValue != 7)
                                                {
                                                    // Any number other than 0–7 raises an enum exception
                                                    // naming GameType and the offending value.
                                                    reader.ThrowEnumException(typeof(GameModel.GameType), enumValue);
                                                }
                                                else
                                                {
                                                    gameType = GameModel.GameType.Puzzle;
                                                }
                                            }
                                            else
                                            {
                                                gameType = GameModel.GameType.Lazy;
                                            }
                                        }
                                        else
                                        {
                                            gameType = GameModel.GameType.Blitz;
                                        }
                                    }
                                    else
                                    {
                                        gameType = GameModel.GameType.Timed;
                                    }
                                }
                                else
                                {
                                    gameType = GameModel.GameType.Endless;
                                }
                            }
                            else
                            {
                                gameType = GameModel.GameType.AgainstPhone;
                            }
                        }
                        else
                        {
                            gameType = GameModel.GameType.Classic;
                        }
                    }
                    else
                    {
                        gameType = GameModel.GameType.None;
                    }
                    // The decoded value is stored on the instance as soon as the field is read, so
                    // a later field 50 overwrites it.
                    gameData4.GameType = gameType;
                }
            }
            else
            {
                (obj = EnsureCreated(obj, reader)).GameId = reader.ReadInt32();
            }
        }

        // Guarantees a non-null result: an empty message, with no fields at all, still returns a
        // new GameData.
        obj = EnsureCreated(obj, reader);
        return obj;
    }

    /// <summary>
    /// Writes a PlayerModel. Numbers, booleans and the double are written only when non-default.
    /// The nested game, the two dictionaries and the two arrays are written as sub-messages or
    /// repeated fields.
    /// </summary>
    private static void Write(GameModel.PlayerModel obj, ProtoWriter writer)
    {
        // Rejects any runtime type other than PlayerModel exactly.
        if (obj.GetType() != typeof(GameModel.PlayerModel)) TypeModel.ThrowUnexpectedSubtype(typeof(GameModel.PlayerModel), obj.GetType());
        // ModelVersionCode is field 1, and zero is omitted like every other Int32 here.
        int num = obj.ModelVersionCode;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // GameIdCycle is field 50.
        num = obj.GameIdCycle;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(50, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // The game in progress is nested as one field-100 sub-message; a null Current writes
        // nothing.
        GameModel.GameData current = obj.Current;
        if (current != null)
        {
            ProtoWriter.WriteFieldHeader(100, WireType.String, writer);
            // Unlike the dictionary entries, the instance itself is passed to StartSubItem because
            // GameData is a reference type.
            SubItemToken token = ProtoWriter.StartSubItem(current, writer);
            Write(current, writer);
            ProtoWriter.EndSubItem(token, writer);
        }

        // Each saved game becomes a field-150 sub-message whose field 1 is the GameType key and
        // field 2 the GameData. An entry with a null value carries only its key.
        Dictionary<GameModel.GameType, GameModel.GameData> savedGames = obj.SavedGames;
        if (savedGames != null)
        {
            // The enumerator is disposed in finally so a throwing Write does not leave it open.
            Dictionary<GameModel.GameType, GameModel.GameData>.Enumerator enumerator = savedGames.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<GameModel.GameType, GameModel.GameData> current2 = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(150, WireType.String, writer);
                    SubItemToken token2 = ProtoWriter.StartSubItem(null, writer);
                    Write(current2, writer);
                    ProtoWriter.EndSubItem(token2, writer);
                }
            }
            finally
            {
                (enumerator as IDisposable).Dispose();
            }
        }
        // Scores use field 201, not 200. The Read switch tests 201, so the two sides must keep the
        // same number.
        Dictionary<GameModel.GameType, GameModel.ScoreData> scores = obj.Scores;
        if (scores != null)
        {
            Dictionary<GameModel.GameType, GameModel.ScoreData>.Enumerator enumerator2 = scores.GetEnumerator();
            try
            {
                while (enumerator2.MoveNext())
                {
                    KeyValuePair<GameModel.GameType, GameModel.ScoreData> current3 = enumerator2.Current;
                    // One field-201 sub-message per GameType/ScoreData entry.
                    ProtoWriter.WriteFieldHeader(201, WireType.String, writer);
                    SubItemToken token3 = ProtoWriter.StartSubItem(null, writer);
                    Write(current3, writer);
                    ProtoWriter.EndSubItem(token3, writer);
                }
            }
            finally
            {
                (enumerator2 as IDisposable).Dispose();
            }
        }
        // Booleans are written only when true. A false flag produces no bytes, so reading into an
        // existing model leaves that flag as it was.
        Boolean treasuryInspected = obj.TreasuryInspected;
        if (treasuryInspected)
        {
            ProtoWriter.WriteFieldHeader(210, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(treasuryInspected, writer);
        }

        // Every element is written, zeros included, so that positions survive. Example: {0, 3}
        // becomes two field-220 varints, 0 then 3. Elements are written unpacked, one header each.
        Int32[] treasuryMatrix = obj.TreasuryMatrix;
        if (treasuryMatrix != null)
        {
            Int32[] array = treasuryMatrix;
            for (Int32 item = 0; item < array.Length; item++)
            {
                // Unpacked repeated field 220; the Read accepts both this form and the packed one.
                ProtoWriter.WriteFieldHeader(220, WireType.Variant, writer);
                ProtoWriter.WriteInt32(array[item], writer);
            }
        }
        // Same per-element layout for the boolean array under field 230, false entries included.
        Boolean[] paidTreasuryMatrix = obj.PaidTreasuryMatrix;
        if (paidTreasuryMatrix != null)
        {
            Boolean[] array2 = paidTreasuryMatrix;
            for (Int32 item2 = 0; item2 < array2.Length; item2++)
            {
                ProtoWriter.WriteFieldHeader(230, WireType.Variant, writer);
                ProtoWriter.WriteBoolean(array2[item2], writer);
            }
        }

        // HintsOn is field 400, written only when true.
        Boolean hintsOn = obj.HintsOn;
        if (hintsOn)
        {
            ProtoWriter.WriteFieldHeader(400, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hintsOn, writer);
        }

        // MusicOn is field 500.
        Boolean musicOn = obj.MusicOn;
        if (musicOn)
        {
            ProtoWriter.WriteFieldHeader(500, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(musicOn, writer);
        }

        // SoundOn is field 505, between MusicOn and the vote flags.
        Boolean soundOn = obj.SoundOn;
        if (soundOn)
        {
            ProtoWriter.WriteFieldHeader(505, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(soundOn, writer);
        }

        // VoteComplete, HasVoted and VoteAchievement occupy fields 550, 551 and 552.
        Boolean voteComplete = obj.VoteComplete;
        if (voteComplete)
        {
            ProtoWriter.WriteFieldHeader(550, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(voteComplete, writer);
        }

        Boolean hasVoted = obj.HasVoted;
        if (hasVoted)
        {
            ProtoWriter.WriteFieldHeader(551, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hasVoted, writer);
        }

        Boolean voteAchievement = obj.VoteAchievement;
        if (voteAchievement)
        {
            ProtoWriter.WriteFieldHeader(552, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(voteAchievement, writer);
        }

        // The two auto-login flags use fields 600 and 610.
        Boolean autoLoginGooglePlus = obj.AutoLoginGooglePlus;
        if (autoLoginGooglePlus)
        {
            ProtoWriter.WriteFieldHeader(600, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(autoLoginGooglePlus, writer);
        }

        Boolean autoLoginFacebook = obj.AutoLoginFacebook;
        if (autoLoginFacebook)
        {
            ProtoWriter.WriteFieldHeader(610, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(autoLoginFacebook, writer);
        }

        // ScoresGameType is stored as a plain Int32 at field 700, not through the GameType table.
        num = obj.ScoresGameType;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(700, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // SwapsAchievement is field 800 and SwapsAchievementUnlocked is field 810.
        num = obj.SwapsAchievement;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(800, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.SwapsAchievementUnlocked;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(810, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }
        // RelaxAchievementUnlocked is field 900 and BlitzAchievementUnlocked is field 910.
        num = obj.RelaxAchievementUnlocked;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(900, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.BlitzAchievementUnlocked;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(910, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // ClassicLevelMax is field 920 and ClassicLevelUnlocked is field 930.
        num = obj.ClassicLevelMax;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(920, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.ClassicLevelUnlocked;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(930, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // MaxBlastedGems is field 940 and MaxBlastedGemsUnlocked is field 950.
        num = obj.MaxBlastedGems;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(940, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.MaxBlastedGemsUnlocked;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(950, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // A Double is written as 8 fixed bytes (Fixed64) under field 1000. As with the float,
        // negative zero is skipped and NaN is written.
        Double num2 = obj.PlayTimeSeconds;
        if (num2 != 0.0)
        {
            ProtoWriter.WriteFieldHeader(1000, WireType.Fixed64, writer);
            ProtoWriter.WriteDouble(num2, writer);
        }

        // Code1, Code2 and Code3 take the consecutive fields 2000, 2001 and 2002.
        num = obj.Code1;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(2000, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }
        num = obj.Code2;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(2001, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.Code3;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(2002, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }
    }

    /// <summary>
    /// Reads a PlayerModel, merging into obj when one is given. Scalars overwrite, arrays are
    /// extended and dictionaries gain entries. The nested Current game is merged into its existing
    /// instance when there is one.
    /// </summary>
    private static GameModel.PlayerModel Read(GameModel.PlayerModel obj, ProtoReader reader)
    {
        Int32 fieldNumber;
        // Loops until the end of the sub-item or stream. Any field absent from the input leaves
        // the existing value in place.
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 50)
                {
                    if (fieldNumber != 100)
                    {
                        if (fieldNumber != 150)
                        {
                            if (fieldNumber != 201)
                            {
                                if (fieldNumber != 210)
                                {
                                    if (fieldNumber != 220)
                                    {
                                        if (fieldNumber != 230)
                                        {
                                            if (fieldNumber != 400)
                                            {
                                                if (fieldNumber != 500)
                                                {
                                                    if (fieldNumber != 505)
                                                    {
                                                        if (fieldNumber != 550)
                                                        {
                                                            if (fieldNumber != 551)
                                                            {
                                                                if (fieldNumber != 552)
                                                                {
                                                                    if (fieldNumber != 600)
                                                                    {
                                                                        if (fieldNumber != 610)
                                                                        {
                                                                            if (fieldNumber != 700)
                                                                            {
                                                                                if (fieldNumber != 800)
                                                                                {
                                                                                    if (fieldNumber != 810)
                                                                                    {
                                                                                        if (fieldNumber != 900)
                                                                                        {
                                                                                            if (fieldNumber != 910)
                                                                                            {
                                                                                                if (fieldNumber != 920)
                                                                                                {
                                                                                                    if (fieldNumber != 930)
                                                                                                    {
                                                                                                        if (fieldNumber != 940)
                                                                                                        {
                                                                                                            if (fieldNumber != 950)
                                                                                                            {
                                                                                                                if (fieldNumber != 1000)
                                                                                                                {
                                                                                                                    if (fieldNumber != 2000)
                                                                                                                    {
                                                                                                                        if (fieldNumber != 2001)
                                                                                                                        {
                                                                                                                            if (fieldNumber != 2002)
                                                                                                                            {
                                                                                                                                // Unknown field numbers are skipped, and the model
                                                                                                                                // is still created so the result is never null.
                                                                                                                                obj = EnsureCreated(obj, reader);
                                                                                                                                reader.SkipField();
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                (obj = EnsureCreated(obj, reader)).Code3 = reader.ReadInt32();
                                                                                                                            }
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            (obj = EnsureCreated(obj, reader)).Code2 = reader.ReadInt32();
                                                                                                                        }
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        (obj = EnsureCreated(obj, reader)).Code1 = reader.ReadInt32();
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    (obj = EnsureCreated(obj, reader)).PlayTimeSeconds = reader.ReadDouble();
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                (obj = EnsureCreated(obj, reader)).MaxBlastedGemsUnlocked = reader.ReadInt32();
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            (obj = EnsureCreated(obj, reader)).MaxBlastedGems = reader.ReadInt32();
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        (obj = EnsureCreated(obj, reader)).ClassicLevelUnlocked = reader.ReadInt32();
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    (obj = EnsureCreated(obj, reader)).ClassicLevelMax = reader.ReadInt32();
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                (obj = EnsureCreated(obj, reader)).BlitzAchievementUnlocked = reader.ReadInt32();
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            (obj = EnsureCreated(obj, reader)).RelaxAchievementUnlocked = reader.ReadInt32();
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        (obj = EnsureCreated(obj, reader)).SwapsAchievementUnlocked = reader.ReadInt32();
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    (obj = EnsureCreated(obj, reader)).SwapsAchievement = reader.ReadInt32();
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                (obj = EnsureCreated(obj, reader)).ScoresGameType = reader.ReadInt32();
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            (obj = EnsureCreated(obj, reader)).AutoLoginFacebook = reader.ReadBoolean();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        (obj = EnsureCreated(obj, reader)).AutoLoginGooglePlus = reader.ReadBoolean();
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    (obj = EnsureCreated(obj, reader)).VoteAchievement = reader.ReadBoolean();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                (obj = EnsureCreated(obj, reader)).HasVoted = reader.ReadBoolean();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            (obj = EnsureCreated(obj, reader)).VoteComplete = reader.ReadBoolean();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        (obj = EnsureCreated(obj, reader)).SoundOn = reader.ReadBoolean();
                                                    }
                                                }
                                                else
                                                {
                                                    (obj = EnsureCreated(obj, reader)).MusicOn = reader.ReadBoolean();
                                                }
                                            }
                                            else
                                            {
                                                (obj = EnsureCreated(obj, reader)).HintsOn = reader.ReadBoolean();
                                            }
                                        }
                                        else
                                        {
                                            // PaidTreasuryMatrix (field 230) accepts both repeated
                                            // encodings and appends the result to any array
                                            // already present.
                                            GameModel.PlayerModel playerModel = obj = EnsureCreated(obj, reader);
                                            Boolean[] paidTreasuryMatrix = playerModel.PaidTreasuryMatrix;
                                            List<Boolean> list;
                                            // A length-delimited wire type means the packed form,
                                            // with all booleans in one block; any other wire type
                                            // means one varint per header.
                                            if (reader.WireType != WireType.String)
                                            {
                                                list = new List<Boolean>();
                                                // Unpacked: read the current value, then keep
                                                // reading while the next header is also 230.
                                                do
                                                {
                                                    list.Add(reader.ReadBoolean());
                                                } while (reader.TryReadFieldHeader(fieldNumber));
                                            }
                                            else
                                            {
                                                // Packed: the booleans sit inside one sub-item, and
                                                // HasSubValue reports whether another varint remains
                                                // before its end.
                                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                                list = new List<Boolean>();
                                                while (ProtoReader.HasSubValue(WireType.Variant, reader))
                                                {
                                                    list.Add(reader.ReadBoolean());
                                                }
                                                ProtoReader.EndSubItem(token, reader);
                                            }
                                            Boolean[] array = paidTreasuryMatrix;
                                            Int32 num;
                                            // A null existing array counts as length 0, so no copy
                                            // is made from it.
                                            if (paidTreasuryMatrix == null)
                                            {
                                                num = 0;
                                            }
                                            else
                                            {
                                                num = array.Length;
                                            }
                                            Int32 num2 = num;
                                            // Concatenation. Example: an existing array of length
                                            // 3 plus 2 incoming values gives length 5, with the
                                            // old values at 0–2 and the new at 3–4.
                                            Boolean[] array2 = new Boolean[num2 + list.Count];
                                            if (num2 != 0)
                                            {
                                                paidTreasuryMatrix.CopyTo(array2, 0);
                                            }
                                            // The new values are placed right after the old ones,
                                            // at offset num2.
                                            list.CopyTo(array2, num2);
                                            Boolean[] array3 = array2;
                                            // array2 comes from new and cannot be null, so the
                                            // property is always replaced with the combined array.
                                            if (array2 != null) { playerModel.PaidTreasuryMatrix = array3; }
                                        }
                                    }
                                    else
                                    {
                                        // TreasuryMatrix (field 220) is handled like
                                        // PaidTreasuryMatrix but with Int32 values.
                                        GameModel.PlayerModel playerModel2 = obj = EnsureCreated(obj, reader);
                                        Int32[] treasuryMatrix = playerModel2.TreasuryMatrix;
                                        List<Int32> list2;
                                        // Packed when the wire type is length-delimited, otherwise
                                        // a run of individual varints.
                                        if (reader.WireType != WireType.String)
                                        {
                                            list2 = new List<Int32>();
                                            do
                                            {
                                                list2.Add(reader.ReadInt32());
                                            } while (reader.TryReadFieldHeader(fieldNumber));
                                        }
                                        else
                                        {
                                            SubItemToken token2 = ProtoReader.StartSubItem(reader);
                                            list2 = new List<Int32>();
                                            // Reads varints until the packed block is exhausted.
                                            while (ProtoReader.HasSubValue(WireType.Variant, reader))
                                            {
                                                list2.Add(reader.ReadInt32());
                                            }
                                            ProtoReader.EndSubItem(token2, reader);
                                        }
                                        Int32[] array4 = treasuryMatrix;
                                        Int32 num3;
                                        if (treasuryMatrix == null)
                                        {
                                            num3 = 0;
                                        }
                                        else
                                        {
                                            num3 = array4.Length;
                                        }
                                        Int32 num4 = num3;
                                        // Example: an existing {1, 2} followed by incoming 5 gives
                                        // {1, 2, 5}.
                                        Int32[] array5 = new Int32[num4 + list2.Count];
                                        if (num4 != 0)
                                        {
                                            treasuryMatrix.CopyTo(array5, 0);
                                        }
                                        // Incoming values go after the existing ones, starting at
                                        // offset num4.
                                        list2.CopyTo(array5, num4);
                                        Int32[] array6 = array5;
                                        if (array5 != null) { playerModel2.TreasuryMatrix = array6; }
                                    }
                                }
                                else
                                {
                                    (obj = EnsureCreated(obj, reader)).TreasuryInspected = reader.ReadBoolean();
                                }
                            }
                            else
                            {
                                // Scores (field 201): entries are added to the existing
                                // dictionary, or to a new one when the property is null.
                                GameModel.PlayerModel playerModel3 = obj = EnsureCreated(obj, reader);
                                Dictionary<GameModel.GameType, GameModel.ScoreData> scores = playerModel3.Scores;
                                Dictionary<GameModel.GameType, GameModel.ScoreData> dictionary = scores;
                                if (scores == null)
                                {
                                    scores = new Dictionary<GameModel.GameType, GameModel.ScoreData>();
                                }
                                do
                                {
                                    KeyValuePair<GameModel.GameType, GameModel.ScoreData> item = default(KeyValuePair<GameModel.GameType, GameModel.ScoreData>);
                                    KeyValuePair<GameModel.GameType, GameModel.ScoreData> item2 = item;
                                    // Each entry is a sub-message decoded by the
                                    // GameType/ScoreData pair Read.
                                    SubItemToken token3 = ProtoReader.StartSubItem(reader);
                                    KeyValuePair<GameModel.GameType, GameModel.ScoreData> keyValuePair = Read(item2, reader);
                                    ProtoReader.EndSubItem(token3, reader);
                                    // A GameType key that appears twice, or one already present in
                                    // the dictionary, makes Add throw ArgumentException.
                                    scores.Add(keyValuePair.Key, keyValuePair.Value);
                                } while (reader.TryReadFieldHeader(fieldNumber));

                                // Only a dictionary created here is assigned back; an existing one
                                // was changed in place.
                                Dictionary<GameModel.GameType, GameModel.ScoreData> dictionary2 = (dictionary == scores) ? null : scores;
                                if (dictionary2 != null) { playerModel3.Scores = dictionary2; }
                            }
                        }
                        else
                        {
                            // SavedGames (field 150) follows the same merge-into-dictionary
                            // pattern with GameData values.
                            GameModel.PlayerModel playerModel4 = obj = EnsureCreated(obj, reader);
                            Dictionary<GameModel.GameType, GameModel.GameData> savedGames = playerModel4.SavedGames;
                            Dictionary<GameModel.GameType, GameModel.GameData> dictionary3 = savedGames;
                            if (savedGames == null)
                            {
                                savedGames = new Dictionary<GameModel.GameType, GameModel.GameData>();
                            }
                            do
                            {
                                KeyValuePair<GameModel.GameType, GameModel.GameData> item3 = default(KeyValuePair<GameModel.GameType, GameModel.GameData>);
                                KeyValuePair<GameModel.GameType, GameModel.GameData> item4 = item3;
                                SubItemToken token4 = ProtoReader.StartSubItem(reader);
                                KeyValuePair<GameModel.GameType, GameModel.GameData> keyValuePair2 = Read(item4, reader);
                                ProtoReader.EndSubItem(token4, reader);
                                // Duplicate GameType keys throw from Add, as for Scores.
                                savedGames.Add(keyValuePair2.Key, keyValuePair2.Value);
                            } while (reader.TryReadFieldHeader(fieldNumber));

                            // Assigns only when a new dictionary was created during this call.
                            Dictionary<GameModel.GameType, GameModel.GameData> dictionary4 = (dictionary3 == savedGames) ? null : savedGames;
                            if (dictionary4 != null) { playerModel4.SavedGames = dictionary4; }
                        }
                    }
                    else
                    {
                        // Field 100: the nested game is read into the current Current instance if
                        // it exists, so members the stream omits keep their old values.
                        GameModel.PlayerModel playerModel5 = obj = EnsureCreated(obj, reader);
                        GameModel.GameData gameData = playerModel5.Current;

                        SubItemToken token5 = ProtoReader.StartSubItem(reader);
                        // The GameData Read ends with EnsureCreated, so this result is never null
                        // even when Current was null or the sub-message is empty.
                        GameModel.GameData gameData2 = Read(gameData, reader);
                        ProtoReader.EndSubItem(token5, reader);

                        GameModel.GameData gameData3 = gameData2;
                        // The null test never fails here, so Current is always set, possibly to
                        // the same instance it already held.
                        if (gameData3 != null) { playerModel5.Current = gameData3; }
                    }
                }
                else
                {
                    (obj = EnsureCreated(obj, reader)).GameIdCycle = reader.ReadInt32();
                }
            }
            else
            {
                (obj = EnsureCreated(obj, reader)).ModelVersionCode = reader.ReadInt32();
            }
        }

        // Returns a model even for empty input.
        obj = EnsureCreated(obj, reader);
        return obj;
    }

    /// <summary>
    /// Writes ScoreData as repeated field 100, one sub-message per row in list order. A null list
    /// writes nothing.
    /// </summary>
    private static void Write(GameModel.ScoreData obj, ProtoWriter writer)
    {
        // Rejects subclasses of ScoreData.
        if (obj.GetType() != typeof(GameModel.ScoreData)) TypeModel.ThrowUnexpectedSubtype(typeof(GameModel.ScoreData), obj.GetType());
        List<GameModel.ScoreRow> rows = obj.Rows;
        if (rows != null)
        {
            foreach (GameModel.ScoreRow current in rows)
            {
                ProtoWriter.WriteFieldHeader(100, WireType.String, writer);
                // Passes the row instance to StartSubItem before writing its body.
                SubItemToken token = ProtoWriter.StartSubItem(current, writer);
                Write(current, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
    }

    /// <summary>
    /// Reads ScoreData, appending incoming rows to any existing list.
    /// </summary>
    private static GameModel.ScoreData Read(GameModel.ScoreData obj, ProtoReader reader)
    {
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 100)
            {
                // Unknown fields are skipped, but the instance is still created.
                obj = EnsureCreated(obj, reader);
                reader.SkipField();
            }
            else
            {
                GameModel.ScoreData scoreData = obj = EnsureCreated(obj, reader);
                // The existing list is kept; list holds the original reference for the identity
                // test below.
                List<GameModel.ScoreRow> rows = scoreData.Rows;
                List<GameModel.ScoreRow> list = rows;
                if (rows == null)
                {
                    // A new list is created only when Rows was null.
                    rows = new List<GameModel.ScoreRow>();
                }
                do
                {
                    SubItemToken token = ProtoReader.StartSubItem(reader);
                    // default(ScoreRow) is null because ScoreRow goes through EnsureCreated, which
                    // requires a class. Each row is therefore a brand-new object.
                    rows.Add(Read(default(GameModel.ScoreRow), reader));
                    ProtoReader.EndSubItem(token, reader);
                } while (reader.TryReadFieldHeader(fieldNumber));
                // An existing list was appended to in place, so only a newly created list is
                // assigned back.
                List<GameModel.ScoreRow> list2 = (list == rows) ? null : rows;
                if (list2 != null) { scoreData.Rows = list2; }
            }
        }

        // Empty input still yields an empty ScoreData.
        obj = EnsureCreated(obj, reader);
        return obj;
    }

    /// <summary>
    /// Writes one score row. It reuses GameData's numbers for the shared members (50 here for
    /// GameId, then 55, 100, 200, 300) and adds the date at 400.
    /// </summary>
    private static void Write(GameModel.ScoreRow obj, ProtoWriter writer)
    {
        // Exact-type check, as in the other class writers.
        if (obj.GetType() != typeof(GameModel.ScoreRow)) TypeModel.ThrowUnexpectedSubtype(typeof(GameModel.ScoreRow), obj.GetType());
        // GameId is field 50 here, whereas GameData stores its GameId at 25.
        Int32 num = obj.GameId;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(50, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.GameVersionCode;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(55, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        num = obj.Level;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(100, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // Score is Int64, written as a varint under field 200.
        Int64 num2 = obj.Score;
        if (num2 != 0L)
        {
            ProtoWriter.WriteFieldHeader(200, WireType.Variant, writer);
            ProtoWriter.WriteInt64(num2, writer);
        }

        num = obj.Swaps;
        if (num != 0)
        {
            ProtoWriter.WriteFieldHeader(300, WireType.Variant, writer);
            ProtoWriter.WriteInt32(num, writer);
        }

        // The date has no default check, so it is written even when it equals default(DateTime).
        DateTime date = obj.Date;
        {
            // Field 400, length-delimited, with the body encoded by BclHelpers.WriteDateTime; the
            // Read side decodes it with BclHelpers.ReadDateTime.
            ProtoWriter.WriteFieldHeader(400, WireType.String, writer);
            BclHelpers.WriteDateTime(date, writer);
        }
    }

    /// <summary>
    /// Reads a score row field by field into obj, creating it on first need.
    /// </summary>
    private static GameModel.ScoreRow Read(GameModel.ScoreRow obj, ProtoReader reader)
    {
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 50)
            {
                if (fieldNumber != 55)
                {
                    if (fieldNumber != 100)
                    {
                        if (fieldNumber != 200)
                        {
                            if (fieldNumber != 300)
                            {
                                if (fieldNumber != 400)
                                {
                                    obj = EnsureCreated(obj, reader);
                                    // Unknown numbers are skipped with the row still created.
                                    reader.SkipField();
                                }
                                else
                                {
                                    (obj = EnsureCreated(obj, reader)).Date = ProtoBuf.BclHelpers.ReadDateTime(reader);
                                }
                            }
                            else
                            {
                                (obj = EnsureCreated(obj, reader)).Swaps = reader.ReadInt32();
                            }
                        }
                        else
                        {
                            (obj = EnsureCreated(obj, reader)).Score = reader.ReadInt64();
                        }
                    }
                    else
                    {
                        (obj = EnsureCreated(obj, reader)).Level = reader.ReadInt32();
                    }
                }
                else
                {
                    (obj = EnsureCreated(obj, reader)).GameVersionCode = reader.ReadInt32();
                }
            }
            else
            {
                (obj = EnsureCreated(obj, reader)).GameId = reader.ReadInt32();
            }
        }

        // An empty row message still returns a ScoreRow instance.
        obj = EnsureCreated(obj, reader);
        return obj;
    }

    /// <summary>
    /// Writes a cell. Unlike the class writers there is no runtime type check. Each member is
    /// written only when it differs from None, zero or false.
    /// </summary>
    private static void Write(GameModel.SerializedCell obj, ProtoWriter writer)
    {
        // CellType goes to field 100, using the colour table None 0 through Orange 7.
        GameModel.CellType cellType = obj.CellType;
        if (cellType != GameModel.CellType.None)
        {
            ProtoWriter.WriteFieldHeader(100, WireType.Variant, writer);
            GameModel.CellType cellType2 = cellType;
            // Unreachable inside the None test above; kept so the mapping table is complete.
            if (cellType2 == GameModel.CellType.None)
            {
                ProtoWriter.WriteInt32(0, writer);
            }
            else if (cellType2 == GameModel.CellType.Yellow)
            {
                ProtoWriter.WriteInt32(1, writer);
            }
            else if (cellType2 == GameModel.CellType.Red)
            {
                ProtoWriter.WriteInt32(2, writer);
            }
            else if (cellType2 == GameModel.CellType.Blue)
            {
                ProtoWriter.WriteInt32(3, writer);
            }
            else if (cellType2 == GameModel.CellType.Purple)
            {
                ProtoWriter.WriteInt32(4, writer);
            }
            else if (cellType2 == GameModel.CellType.Gray)
            {
                ProtoWriter.WriteInt32(5, writer);
            }
            else if (cellType2 == GameModel.CellType.Green)
            {
                ProtoWriter.WriteInt32(6, writer);
            }
            else if (cellType2 == GameModel.CellType.Orange)
            {
                ProtoWriter.WriteInt32(7, writer);
            }
            else
            {
                // Any CellType outside the eight listed members throws after the field-100 header
                // has been written.
                ProtoWriter.ThrowEnumException(writer, cellType2);
            }
        }
        // EffectType goes to field 200.
        GameModel.EffectType effectType = obj.EffectType;
        if (effectType != GameModel.EffectType.None)
        {
            ProtoWriter.WriteFieldHeader(200, WireType.Variant, writer);
            GameModel.EffectType effectType2 = effectType;
            if (effectType2 == GameModel.EffectType.None)
            {
                ProtoWriter.WriteInt32(0, writer);
            }
            else if (effectType2 == GameModel.EffectType.Blast9)
            {
                // Blast9 is 1, and the following members run consecutively up to Prismatic at 7.
                ProtoWriter.WriteInt32(1, writer);
            }
            else if (effectType2 == GameModel.EffectType.FireLine)
            {
                ProtoWriter.WriteInt32(2, writer);
            }
            else if (effectType2 == GameModel.EffectType.CrossStars)
            {
                ProtoWriter.WriteInt32(3, writer);
            }
            else if (effectType2 == GameModel.EffectType.Lightning)
            {
                ProtoWriter.WriteInt32(4, writer);
            }
            else if (effectType2 == GameModel.EffectType.GreenPuff)
            {
                ProtoWriter.WriteInt32(5, writer);
            }
            else if (effectType2 == GameModel.EffectType.PurpleSplash)
            {
                ProtoWriter.WriteInt32(6, writer);
            }
            else if (effectType2 == GameModel.EffectType.Prismatic)
            {
                ProtoWriter.WriteInt32(7, writer);
            }
            else if (effectType2 == GameModel.EffectType.HyperColor)
            {
                // HyperColor is written as 100, not 8, so readers must accept 100 and reject 8
                // through 99.
                ProtoWriter.WriteInt32(100, writer);
            }
            else
            {
                ProtoWriter.ThrowEnumException(writer, effectType2);
            }
        }
        // AdditionalTime is field 300, written only when non-zero.
        Int32 additionalTime = obj.AdditionalTime;
        if (additionalTime != 0)
        {
            ProtoWriter.WriteFieldHeader(300, WireType.Variant, writer);
            ProtoWriter.WriteInt32(additionalTime, writer);
        }

        // IsEpic is field 400, written only when true.
        Boolean isEpic = obj.IsEpic;
        if (isEpic)
        {
            ProtoWriter.WriteFieldHeader(400, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(isEpic, writer);
        }

        // EpicLevel is field 500.
        Int32 epicLevel = obj.EpicLevel;
        if (epicLevel != 0)
        {
            ProtoWriter.WriteFieldHeader(500, WireType.Variant, writer);
            ProtoWriter.WriteInt32(epicLevel, writer);
        }
    }

    /// <summary>
    /// Reads a cell by assigning straight onto obj without EnsureCreated and returns it. Callers
    /// use the returned value (list.Add, and the Deserialize helper), not the argument they passed
    /// in.
    /// </summary>
    private static GameModel.SerializedCell Read(GameModel.SerializedCell obj, ProtoReader reader)
    {
        // Decoded enum values kept across loop iterations; each is stored on obj as soon as it is
        // read.
        GameModel.CellType cellType = GameModel.CellType.None;
        GameModel.EffectType effectType = GameModel.EffectType.None;
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 100)
            {
                if (fieldNumber != 200)
                {
                    if (fieldNumber != 300)
                    {
                        if (fieldNumber != 400)
                        {
                            if (fieldNumber != 500)
                            {
                                // Unknown fields are skipped and the cell keeps its other values.
                                reader.SkipField();
                            }
                            else
                            {
                                // The last field-500 value seen wins.
                                obj.EpicLevel = reader.ReadInt32();
                            }
                        }
                        else
                        {
                            obj.IsEpic = reader.ReadBoolean();
                        }
                    }
                    else
                    {
                        obj.AdditionalTime = reader.ReadInt32();
                    }
                }
                else
                {
                    // Field 200 is decoded with the EffectType table.
                    Int32 enumValue = reader.ReadInt32();
                    if (enumValue != 0)
                    {
                        if (enumValue != 1)
                        {
                            if (enumValue != 2)
                            {
                                if (enumValue != 3)
                                {
                                    if (enumValue != 4)
                                    {
                                        if (enumValue != 5)
                                        {
                                            if (enumValue != 6)
                                            {
                                                if (enumValue != 7)
                                                {
                                                    // 100 is the only accepted value above 7. Example: 8
                                                    // reaches ThrowEnumException, while 100 decodes to
                                                    // HyperColor.
                                                    if (enumValue != 100)
                                                    {
                                                        reader.ThrowEnumException(typeof(GameModel.EffectType), enumValue);
                                                    }
                                                    else
                                                    {
                                                        effectType = GameModel.EffectType.HyperColor;
                                                    }
                                                }
                                                else
                                                {
                                                    effectType = GameModel.EffectType.Prismatic;
                                                }
                                            }
                                            else
                                            {
                                                effectType = GameModel.EffectType.PurpleSplash;
                                            }
                                        }
                                        else
                                        {
                                            effectType = GameModel.EffectType.GreenPuff;
                                        }
                                    }
                                    else
                                    {
                                        effectType = GameModel.EffectType.Lightning;
                                    }
                                }
                                else
                                {
                                    effectType = GameModel.EffectType.CrossStars;
                                }
                            }
                            else
                            {
                                effectType = GameModel.EffectType.FireLine;
                            }
                        }
                        else
                        {
                            effectType = GameModel.EffectType.Blast9;
                        }
                    }
                    else
                    {
                        effectType = GameModel.EffectType.None;
                    }
                    // Stored as soon as it is decoded.
                    obj.EffectType = effectType;
                }
            }
            else
            {
                // Field 100 is decoded with the CellType table, 0 to 7.
                Int32 enumValue = reader.ReadInt32();
                if (enumValue != 0)
                {
                    if (enumValue != 1)
                    {
                        if (enumValue != 2)
                        {
                            if (enumValue != 3)
                            {
                                if (enumValue != 4)
                                {
                                    if (enumValue != 5)
                                    {
                                        if (enumValue != 6)
                                        {
                                            if (enumValue != 7)
                                            {
                                                // Any number outside 0–7 throws, naming CellType.
                                                reader.ThrowEnumException(typeof(GameModel.CellType), enumValue);
                                            }
                                            else
                                            {
                                                cellType = GameModel.CellType.Orange;
                                            }
                                        }
                                        else
                                        {
                                            cellType = GameModel.CellType.Green;
                                        }
                                    }
                                    else
                                    {
                                        cellType = GameModel.CellType.Gray;
                                    }
                                }
                                else
                                {
                                    cellType = GameModel.CellType.Purple;
                                }
                            }
                            else
                            {
                                cellType = GameModel.CellType.Blue;
                            }
                        }
                        else
                        {
                            cellType = GameModel.CellType.Red;
                        }
                    }
                    else
                    {
                        cellType = GameModel.CellType.Yellow;
                    }
                }
                else
                {
                    cellType = GameModel.CellType.None;
                }
                // Stored as soon as it is decoded.
                obj.CellType = cellType;
            }
        }
        // Returns the filled value; a message with no fields returns obj unchanged.
        return obj;
    }

    /// <summary>
    /// Top-level form of a GameType (key 5): a field-1 header followed by the mapped number. Unlike
    /// the member form in GameData, None is written too, as 0.
    /// </summary>
    private static void Write(GameModel.GameType obj, ProtoWriter writer)
    {
        // The header is written before the member is matched, so an unknown member throws after
        // emitting it.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        if (obj == GameModel.GameType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
            // Each branch returns at once, so at most one number is written.
            return;
        }
        if (obj == GameModel.GameType.Classic)
        {
            ProtoWriter.WriteInt32(1, writer);
            return;
        }
        if (obj == GameModel.GameType.AgainstPhone)
        {
            ProtoWriter.WriteInt32(2, writer);
            return;
        }
        if (obj == GameModel.GameType.Endless)
        {
            ProtoWriter.WriteInt32(3, writer);
            return;
        }
        if (obj == GameModel.GameType.Timed)
        {
            ProtoWriter.WriteInt32(4, writer);
            return;
        }
        if (obj == GameModel.GameType.Blitz)
        {
            ProtoWriter.WriteInt32(5, writer);
            return;
        }
        if (obj == GameModel.GameType.Lazy)
        {
            ProtoWriter.WriteInt32(6, writer);
            return;
        }
        if (obj == GameModel.GameType.Puzzle)
        {
            ProtoWriter.WriteInt32(7, writer);
            return;
        }
        // Reached only for a value that is not one of the eight members.
        ProtoWriter.ThrowEnumException(writer, obj);
    }

    /// <summary>
    /// Maps a single varint read at the reader's current position to a GameType, without a
    /// field-header loop. The incoming obj is ignored.
    /// </summary>
    private static GameModel.GameType Read(GameModel.GameType obj, ProtoReader reader)
    {
        Int32 enumValue = reader.ReadInt32();
        if (enumValue != 0)
        {
            if (enumValue != 1)
            {
                if (enumValue != 2)
                {
                    if (enumValue != 3)
                    {
                        if (enumValue != 4)
                        {
                            if (enumValue != 5)
                            {
                                if (enumValue != 6)
                                {
                                    if (enumValue != 7)
                                    {
                                        // Numbers outside 0–7 raise an enum exception.
                                        reader.ThrowEnumException(typeof(GameModel.GameType), enumValue);
                                    }
                                    else
                                    {
                                        return GameModel.GameType.Puzzle;
                                    }
                                }
                                else
                                {
                                    return GameModel.GameType.Lazy;
                                }
                            }
                            else
                            {
                                return GameModel.GameType.Blitz;
                            }
                        }
                        else
                        {
                            return GameModel.GameType.Timed;
                        }
                    }
                    else
                    {
                        return GameModel.GameType.Endless;
                    }
                }
                else
                {
                    return GameModel.GameType.AgainstPhone;
                }
            }
            else
            {
                return GameModel.GameType.Classic;
            }
        }
        else
        {
            return GameModel.GameType.None;
        }
        // Reached only if ThrowEnumException returns without throwing; C# needs a value on every
        // path, so the enum's default is returned.
        return default(GameModel.GameType);
    }

    /// <summary>
    /// Writes one EffectCount entry. The key goes to field 1 and the count to field 2, and both are
    /// written unconditionally, including None and 0, so every entry carries both fields.
    /// </summary>
    private static void Write(KeyValuePair<GameModel.EffectType, Int32> obj, ProtoWriter writer)
    {
        GameModel.EffectType key = obj.Key;
        // The header is written before the key is validated.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        GameModel.EffectType effectType = key;
        if (effectType == GameModel.EffectType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
        }
        else if (effectType == GameModel.EffectType.Blast9)
        {
            ProtoWriter.WriteInt32(1, writer);
        }
        else if (effectType == GameModel.EffectType.FireLine)
        {
            ProtoWriter.WriteInt32(2, writer);
        }
        else if (effectType == GameModel.EffectType.CrossStars)
        {
            ProtoWriter.WriteInt32(3, writer);
        }
        else if (effectType == GameModel.EffectType.Lightning)
        {
            ProtoWriter.WriteInt32(4, writer);
        }
        else if (effectType == GameModel.EffectType.GreenPuff)
        {
            ProtoWriter.WriteInt32(5, writer);
        }
        else if (effectType == GameModel.EffectType.PurpleSplash)
        {
            ProtoWriter.WriteInt32(6, writer);
        }
        else if (effectType == GameModel.EffectType.Prismatic)
        {
            ProtoWriter.WriteInt32(7, writer);
        }
        else if (effectType == GameModel.EffectType.HyperColor)
        {
            // HyperColor is 100 here as well, matching the cell and standalone EffectType writers.
            ProtoWriter.WriteInt32(100, writer);
        }
        else
        {
            // An unlisted key throws, which stops writing the whole GameData.
            ProtoWriter.ThrowEnumException(writer, effectType);
        }
        // The count is always written, even when it is 0.
        int value = obj.Value;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(value, writer);
    }

    /// <summary>
    /// Rebuilds one EffectCount entry. Key and value start from the passed pair (the default pair
    /// when called from the dictionary loop), and a missing field keeps that starting value.
    /// </summary>
    private static KeyValuePair<GameModel.EffectType, int> Read(KeyValuePair<GameModel.EffectType, int> obj, ProtoReader reader)
    {
        GameModel.EffectType key = obj.Key;
        int value = obj.Value;
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    // Any field other than 1 or 2 is skipped.
                    reader.SkipField();
                }
                else
                {
                    // A repeated field 2 overwrites the earlier count.
                    value = reader.ReadInt32();
                }
            }
            else
            {
                Int32 enumValue = reader.ReadInt32();
                if (enumValue != 0)
                {
                    if (enumValue != 1)
                    {
                        if (enumValue != 2)
                        {
                            if (enumValue != 3)
                            {
                                if (enumValue != 4)
                                {
                                    if (enumValue != 5)
                                    {
                                        if (enumValue != 6)
                                        {
                                            if (enumValue != 7)
                                            {
                                                if (enumValue != 100)
                                                {
                                                    // Numbers outside 0–7 and 100 raise an enum
                                                    // exception.
                                                    reader.ThrowEnumException(typeof(GameModel.EffectType), enumValue);
                                                }
                                                else
                                                {
                                                    key = GameModel.EffectType.HyperColor;
                                                }
                                            }
                                            else
                                            {
                                                key = GameModel.EffectType.Prismatic;
                                            }
                                        }
                                        else
                                        {
                                            key = GameModel.EffectType.PurpleSplash;
                                        }
                                    }
                                    else
                                    {
                                        key = GameModel.EffectType.GreenPuff;
                                    }
                                }
                                else
                                {
                                    key = GameModel.EffectType.Lightning;
                                }
                            }
                            else
                            {
                                key = GameModel.EffectType.CrossStars;
                            }
                        }
                        else
                        {
                            key = GameModel.EffectType.FireLine;
                        }
                    }
                    else
                    {
                        key = GameModel.EffectType.Blast9;
                    }
                }
                else
                {
                    key = GameModel.EffectType.None;
                }
            }
        }
        // KeyValuePair is immutable, so a new pair is built from the decoded locals.
        obj = new KeyValuePair<GameModel.EffectType, int>(key, value);
        return obj;
    }

    /// <summary>
    /// Writes one AdditionalTimeCount entry. The key is field 1 and the value is field 2, and both
    /// are written even when zero.
    /// </summary>
    private static void Write(KeyValuePair<Int32, Int32> obj, ProtoWriter writer)
    {
        Int32 key = obj.Key;
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteInt32(key, writer);
        }
        Int32 value = obj.Value;
        ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
        ProtoWriter.WriteInt32(value, writer);
    }

    /// <summary>
    /// Reads an integer pair. A missing key or value stays at the value taken from obj, which is 0
    /// when the dictionary loop passes a default pair.
    /// </summary>
    private static KeyValuePair<Int32, Int32> Read(KeyValuePair<Int32, Int32> obj, ProtoReader reader)
    {
        Int32 key = obj.Key;
        Int32 value = obj.Value;
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    // Unknown field numbers inside the entry are skipped.
                    reader.SkipField();
                }
                else
                {
                    value = reader.ReadInt32();
                }
            }
            else
            {
                key = reader.ReadInt32();
            }
        }
        // The pair is rebuilt from the two decoded integers.
        obj = new KeyValuePair<Int32, Int32>(key, value);
        return obj;
    }

    /// <summary>
    /// Writes one SavedGames entry. The GameType key is always written to field 1, and the game is
    /// nested as field 2 only when it is non-null.
    /// </summary>
    private static void Write(KeyValuePair<GameModel.GameType, GameModel.GameData> obj, ProtoWriter writer)
    {
        GameModel.GameType key = obj.Key;
        // The key is written even when it is None, as 0.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        GameModel.GameType gameType = key;
        if (gameType == GameModel.GameType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
        }
        else if (gameType == GameModel.GameType.Classic)
        {
            ProtoWriter.WriteInt32(1, writer);
        }
        else if (gameType == GameModel.GameType.AgainstPhone)
        {
            ProtoWriter.WriteInt32(2, writer);
        }
        else if (gameType == GameModel.GameType.Endless)
        {
            ProtoWriter.WriteInt32(3, writer);
        }
        else if (gameType == GameModel.GameType.Timed)
        {
            ProtoWriter.WriteInt32(4, writer);
        }
        else if (gameType == GameModel.GameType.Blitz)
        {
            ProtoWriter.WriteInt32(5, writer);
        }
        else if (gameType == GameModel.GameType.Lazy)
        {
            ProtoWriter.WriteInt32(6, writer);
        }
        else if (gameType == GameModel.GameType.Puzzle)
        {
            ProtoWriter.WriteInt32(7, writer);
        }
        else
        {
            // An unlisted key throws before the value is written.
            ProtoWriter.ThrowEnumException(writer, gameType);
        }
        GameModel.GameData value = obj.Value;
        // A null value writes only the key, and reading it back gives a pair with a null value.
        if (value != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            // The GameData instance is passed to StartSubItem and its body is written by the
            // GameData overload.
            SubItemToken token = ProtoWriter.StartSubItem(value, writer);
            Write(value, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
    }

    /// <summary>
    /// Reads a SavedGames entry. Key and value start from the passed pair, so a default pair yields
    /// key None and a null game unless fields 1 and 2 supply them.
    /// </summary>
    private static KeyValuePair<GameModel.GameType, GameModel.GameData> Read(KeyValuePair<GameModel.GameType, GameModel.GameData> obj, ProtoReader reader)
    {
        GameModel.GameType key = obj.Key;
        GameModel.GameData value = obj.Value;
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                // Field 1 is decoded with the same GameType table as elsewhere.
                case 1:
                    {
                        Int32 enumValue = reader.ReadInt32();
                        if (enumValue != 0)
                        {
                            if (enumValue != 1)
                            {
                                if (enumValue != 2)
                                {
                                    if (enumValue != 3)
                                    {
                                        if (enumValue != 4)
                                        {
                                            if (enumValue != 5)
                                            {
                                                if (enumValue != 6)
                                                {
                                                    if (enumValue != 7)
                                                    {
                                                        // Out-of-range key numbers throw.
                                                        reader.ThrowEnumException(typeof(GameModel.GameType), enumValue);
                                                    }
                                                    else
                                                    {
                                                        key = GameModel.GameType.Puzzle;
                                                    }
                                                }
                                                else
                                                {
                                                    key = GameModel.GameType.Lazy;
                                                }
                                            }
                                            else
                                            {
                                                key = GameModel.GameType.Blitz;
                                            }
                                        }
                                        else
                                        {
                                            key = GameModel.GameType.Timed;
                                        }
                                    }
                                    else
                                    {
                                        key = GameModel.GameType.Endless;
                                    }
                                }
                                else
                                {
                                    key = GameModel.GameType.AgainstPhone;
                                }
                            }
                            else
                            {
                                key = GameModel.GameType.Classic;
                            }
                        }
                        else
                        {
                            key = GameModel.GameType.None;
                        }
                        break;
                    }
                // Field 2 merges into the current value: null on the first occurrence, so a new
                // GameData is created; on a repeat, the game from the earlier occurrence.
                case 2:
                    {
                        GameModel.GameData obj2 = value;
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        GameModel.GameData gameData = Read(obj2, reader);
                        ProtoReader.EndSubItem(token, reader);

                        GameModel.GameData gameData2 = gameData;
                        // The GameData Read never returns null, so value is always replaced here.
                        if (gameData2 != null) { value = gameData2; }
                        break;
                    }
                default:
                    // Other field numbers inside the entry are skipped.
                    reader.SkipField();
                    break;
            }
        }

        // Builds the immutable pair from the decoded key and game.
        obj = new KeyValuePair<GameModel.GameType, GameModel.GameData>(key, value);
        return obj;
    }

    /// <summary>
    /// Writes one Scores entry: key in field 1, always written, and ScoreData nested in field 2
    /// only when non-null.
    /// </summary>
    private static void Write(KeyValuePair<GameModel.GameType, GameModel.ScoreData> obj, ProtoWriter writer)
    {
        GameModel.GameType key = obj.Key;
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        GameModel.GameType gameType = key;
        if (gameType == GameModel.GameType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
        }
        else if (gameType == GameModel.GameType.Classic)
        {
            ProtoWriter.WriteInt32(1, writer);
        }
        else if (gameType == GameModel.GameType.AgainstPhone)
        {
            ProtoWriter.WriteInt32(2, writer);
        }
        else if (gameType == GameModel.GameType.Endless)
        {
            ProtoWriter.WriteInt32(3, writer);
        }
        else if (gameType == GameModel.GameType.Timed)
        {
            ProtoWriter.WriteInt32(4, writer);
        }
        else if (gameType == GameModel.GameType.Blitz)
        {
            ProtoWriter.WriteInt32(5, writer);
        }
        else if (gameType == GameModel.GameType.Lazy)
        {
            ProtoWriter.WriteInt32(6, writer);
        }
        else if (gameType == GameModel.GameType.Puzzle)
        {
            ProtoWriter.WriteInt32(7, writer);
        }
        else
        {
            // An unknown GameType key throws before the value is written.
            ProtoWriter.ThrowEnumException(writer, gameType);
        }
        GameModel.ScoreData value = obj.Value;
        // A null ScoreData writes only the key, and reading it back gives a pair with a null
        // value.
        if (value != null)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            SubItemToken token = ProtoWriter.StartSubItem(value, writer);
            Write(value, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
    }

    /// <summary>
    /// Reads a Scores entry using the same scheme as the SavedGames pair, with ScoreData values.
    /// </summary>
    private static KeyValuePair<GameModel.GameType, GameModel.ScoreData> Read(KeyValuePair<GameModel.GameType, GameModel.ScoreData> obj, ProtoReader reader)
    {
        GameModel.GameType key = obj.Key;
        GameModel.ScoreData value = obj.Value;
        Int32 fieldNumber;
        while ((fieldNumber = reader.ReadFieldHeader()) > 0)
        {
            switch (fieldNumber)
            {
                case 1:
                    {
                        Int32 enumValue = reader.ReadInt32();
                        if (enumValue != 0)
                        {
                            if (enumValue != 1)
                            {
                                if (enumValue != 2)
                                {
                                    if (enumValue != 3)
                                    {
                                        if (enumValue != 4)
                                        {
                                            if (enumValue != 5)
                                            {
                                                if (enumValue != 6)
                                                {
                                                    if (enumValue != 7)
                                                    {
                                                        // Key numbers outside 0–7 throw.
                                                        reader.ThrowEnumException(typeof(GameModel.GameType), enumValue);
                                                    }
                                                    else
                                                    {
                                                        key = GameModel.GameType.Puzzle;
                                                    }
                                                }
                                                else
                                                {
                                                    key = GameModel.GameType.Lazy;
                                                }
                                            }
                                            else
                                            {
                                                key = GameModel.GameType.Blitz;
                                            }
                                        }
                                        else
                                        {
                                            key = GameModel.GameType.Timed;
                                        }
                                    }
                                    else
                                    {
                                        key = GameModel.GameType.Endless;
                                    }
                                }
                                else
                                {
                                    key = GameModel.GameType.AgainstPhone;
                                }
                            }
                            else
                            {
                                key = GameModel.GameType.Classic;
                            }
                        }
                        else
                        {
                            key = GameModel.GameType.None;
                        }
                        break;
                    }
                // A repeated field 2 appends rows to the ScoreData read by the earlier occurrence,
                // because that instance is passed back into the ScoreData Read.
                case 2:
                    {
                        GameModel.ScoreData obj2 = value;
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        GameModel.ScoreData scoreData = Read(obj2, reader);
                        ProtoReader.EndSubItem(token, reader);

                        GameModel.ScoreData scoreData2 = scoreData;
                        // The ScoreData Read never returns null, so value is always replaced.
                        if (scoreData2 != null) { value = scoreData2; }
                        break;
                    }
                default:
                    // Unknown fields in the entry are skipped.
                    reader.SkipField();
                    break;
            }
        }
        // The pair is rebuilt from the decoded locals.
        obj = new KeyValuePair<GameModel.GameType, GameModel.ScoreData>(key, value);

        return obj;
    }

    /// <summary>
    /// Top-level form of a CellType (key 10): a field-1 header and the colour number, with None
    /// written as 0.
    /// </summary>
    private static void Write(GameModel.CellType obj, ProtoWriter writer)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        if (obj == GameModel.CellType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
        }
        else if (obj == GameModel.CellType.Yellow)
        {
            ProtoWriter.WriteInt32(1, writer);
        }
        else if (obj == GameModel.CellType.Red)
        {
            ProtoWriter.WriteInt32(2, writer);
        }
        else if (obj == GameModel.CellType.Blue)
        {
            ProtoWriter.WriteInt32(3, writer);
        }
        else if (obj == GameModel.CellType.Purple)
        {
            ProtoWriter.WriteInt32(4, writer);
        }
        else if (obj == GameModel.CellType.Gray)
        {
            ProtoWriter.WriteInt32(5, writer);
        }
        else if (obj == GameModel.CellType.Green)
        {
            ProtoWriter.WriteInt32(6, writer);
        }
        else if (obj == GameModel.CellType.Orange)
        {
            ProtoWriter.WriteInt32(7, writer);
        }
        else
        {
            // Reached for any value that is not one of the eight colour members.
            ProtoWriter.ThrowEnumException(writer, obj);
        }
    }

    /// <summary>
    /// Maps a single varint at the current position to a CellType. The incoming obj value is not
    /// used.
    /// </summary>
    private static GameModel.CellType Read(GameModel.CellType obj, ProtoReader reader)
    {
        Int32 enumValue = reader.ReadInt32();
        if (enumValue != 0)
        {
            if (enumValue != 1)
            {
                if (enumValue != 2)
                {
                    if (enumValue != 3)
                    {
                        if (enumValue != 4)
                        {
                            if (enumValue != 5)
                            {
                                if (enumValue != 6)
                                {
                                    if (enumValue != 7)
                                    {
                                        // Numbers outside 0–7 throw.
                                        reader.ThrowEnumException(typeof(GameModel.CellType), enumValue);
                                    }
                                    else
                                    {
                                        return GameModel.CellType.Orange;
                                    }
                                }
                                else
                                {
                                    return GameModel.CellType.Green;
                                }
                            }
                            else
                            {
                                return GameModel.CellType.Gray;
                            }
                        }
                        else
                        {
                            return GameModel.CellType.Purple;
                        }
                    }
                    else
                    {
                        return GameModel.CellType.Blue;
                    }
                }
                else
                {
                    return GameModel.CellType.Red;
                }
            }
            else
            {
                return GameModel.CellType.Yellow;
            }
        }
        else
        {
            return GameModel.CellType.None;
        }
        // Only reachable if ThrowEnumException returns; supplies the value C# requires on every
        // path.
        return default(GameModel.CellType);
    }

    /// <summary>
    /// Top-level form of an EffectType (key 11): a field-1 header and the mapped number, with
    /// HyperColor as 100.
    /// </summary>
    private static void Write(GameModel.EffectType obj, ProtoWriter writer)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
        if (obj == GameModel.EffectType.None)
        {
            ProtoWriter.WriteInt32(0, writer);
            return;
        }
        if (obj == GameModel.EffectType.Blast9)
        {
            ProtoWriter.WriteInt32(1, writer);
            return;
        }
        if (obj == GameModel.EffectType.FireLine)
        {
            ProtoWriter.WriteInt32(2, writer);
            return;
        }
        if (obj == GameModel.EffectType.CrossStars)
        {
            ProtoWriter.WriteInt32(3, writer);
            return;
        }
        if (obj == GameModel.EffectType.Lightning)
        {
            ProtoWriter.WriteInt32(4, writer);
            return;
        }
        if (obj == GameModel.EffectType.GreenPuff)
        {
            ProtoWriter.WriteInt32(5, writer);
            return;
        }
        if (obj == GameModel.EffectType.PurpleSplash)
        {
            ProtoWriter.WriteInt32(6, writer);
            return;
        }
        if (obj == GameModel.EffectType.Prismatic)
        {
            ProtoWriter.WriteInt32(7, writer);
            return;
        }
        if (obj == GameModel.EffectType.HyperColor)
        {
            ProtoWriter.WriteInt32(100, writer);
            return;
        }
        // An unlisted member throws after the header has been written.
        ProtoWriter.ThrowEnumException(writer, obj);
    }

    /// <summary>
    /// Maps a single varint to an EffectType, accepting 0–7 and 100; the incoming obj is ignored.
    /// </summary>
    private static GameModel.EffectType Read(GameModel.EffectType obj, ProtoReader reader)
    {
        Int32 enumValue = reader.ReadInt32();
        if (enumValue != 0)
        {
            if (enumValue != 1)
            {
                if (enumValue != 2)
                {
                    if (enumValue != 3)
                    {
                        if (enumValue != 4)
                        {
                            if (enumValue != 5)
                            {
                                if (enumValue != 6)
                                {
                                    if (enumValue != 7)
                                    {
                                        if (enumValue != 100)
                                        {
                                            // Any other number, including 8 through 99, throws.
                                            reader.ThrowEnumException(typeof(GameModel.EffectType), enumValue);
                                        }
                                        else
                                        {
                                            return GameModel.EffectType.HyperColor;
                                        }
                                    }
                                    else
                                    {
                                        return GameModel.EffectType.Prismatic;
                                    }
                                }
                                else
                                {
                                    return GameModel.EffectType.PurpleSplash;
                                }
                            }
                            else
                            {
                                return GameModel.EffectType.GreenPuff;
                            }
                        }
                        else
                        {
                            return GameModel.EffectType.Lightning;
                        }
                    }
                    else
                    {
                        return GameModel.EffectType.CrossStars;
                    }
                }
                else
                {
                    return GameModel.EffectType.FireLine;
                }
            }
            else
            {
                return GameModel.EffectType.Blast9;
            }
        }
        else
        {
            return GameModel.EffectType.None;
        }
        // Only reachable if ThrowEnumException returns without throwing.
        return default(GameModel.EffectType);
    }

    /// <summary>
    /// Looks up the key by exact Type identity. A type absent from knownTypes, including a subclass
    /// of a listed class, gets -1.
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
        return Array.IndexOf<Type>(knownTypes, type);
    }

    /// <summary>
    /// Dispatches on a key from GetKeyImpl. The cast must match the case, so a boxed value of the
    /// wrong type throws InvalidCastException. A key outside 0–11, such as -1, falls through and
    /// writes nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        switch (key)
        {
            // Keys 0–3 are the class types, which get a runtime type check inside their Write.
            case 0:
                Write((GameModel.GameData)value, dest);
                return;
            case 1:
                Write((GameModel.PlayerModel)value, dest);
                return;
            case 2:
                Write((GameModel.ScoreData)value, dest);
                return;
            case 3:
                Write((GameModel.ScoreRow)value, dest);
                return;
            case 4:
                Write((GameModel.SerializedCell)value, dest);
                return;
            // Keys 5, 10 and 11 write the enum wrapped in a field-1 header.
            case 5:
                Write((GameModel.GameType)value, dest);
                return;
            // Keys 6–9 are the dictionary entry types, written as two-field messages.
            case 6:
                Write((KeyValuePair<GameModel.EffectType, Int32>)value, dest);
                return;
            case 7:
                Write((KeyValuePair<Int32, Int32>)value, dest);
                return;
            case 8:
                Write((KeyValuePair<GameModel.GameType, GameModel.GameData>)value, dest);
                return;
            case 9:
                Write((KeyValuePair<GameModel.GameType, GameModel.ScoreData>)value, dest);
                return;
            case 10:
                Write((GameModel.CellType)value, dest);
                return;
            case 11:
                Write((GameModel.EffectType)value, dest);
                return;
        }
    }

    /// <summary>
    /// Keys 0–3 cast value directly, because a null reference casts to the class type and the Read
    /// then creates the instance. Keys 4–11 go through helpers that replace a null value with the
    /// type's default before casting.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        switch (key)
        {
            case 0:
                return Read((GameModel.GameData)value, source);
            case 1:
                return Read((GameModel.PlayerModel)value, source);
            case 2:
                return Read((GameModel.ScoreData)value, source);
            case 3:
                return Read((GameModel.ScoreRow)value, source);
            case 4:
                return ReadSerializedCell(value, source);
            case 5:
                return ReadGameType(value, source);
            case 6:
                return ReadEffectCountPair(value, source);
            case 7:
                return ReadAdditionalTimePair(value, source);
            case 8:
                return ReadSavedGamePair(value, source);
            case 9:
                return ReadScorePair(value, source);
            case 10:
                return ReadCellType(value, source);
            case 11:
                return ReadEffectType(value, source);
        }
        // An unrecognised key returns null without touching the reader.
        return null;
    }

    /// <summary>
    /// For a null value, reads into default(SerializedCell) instead of casting null; otherwise
    /// casts the boxed value and reads into it. The filled result is returned boxed.
    /// </summary>
    internal static object ReadSerializedCell(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(GameModel.SerializedCell), reader);
        return Read((GameModel.SerializedCell)value, reader);
    }

    /// <summary>
    /// A null value is replaced by default(GameType); either way the Read decodes the varint
    /// without looking at the starting value.
    /// </summary>
    internal static object ReadGameType(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(GameModel.GameType), reader);
        return Read((GameModel.GameType)value, reader);
    }

    /// <summary>
    /// A null value becomes the default pair, so a missing key or count decodes to the default
    /// EffectType or 0.
    /// </summary>
    internal static object ReadEffectCountPair(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(KeyValuePair<GameModel.EffectType, Int32>), reader);
        return Read((KeyValuePair<GameModel.EffectType, Int32>)value, reader);
    }

    /// <summary>
    /// A null value becomes the pair (0, 0) before the fields are read.
    /// </summary>
    internal static object ReadAdditionalTimePair(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(KeyValuePair<Int32, Int32>), reader);
        return Read((KeyValuePair<Int32, Int32>)value, reader);
    }

    /// <summary>
    /// A null value becomes a pair with key None and a null game, which the Read fills from fields
    /// 1 and 2.
    /// </summary>
    internal static object ReadSavedGamePair(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(KeyValuePair<GameModel.GameType, GameModel.GameData>), reader);
        return Read((KeyValuePair<GameModel.GameType, GameModel.GameData>)value, reader);
    }

    /// <summary>
    /// A null value becomes a pair with key None and null ScoreData before reading.
    /// </summary>
    internal static object ReadScorePair(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(KeyValuePair<GameModel.GameType, GameModel.ScoreData>), reader);
        return Read((KeyValuePair<GameModel.GameType, GameModel.ScoreData>)value, reader);
    }

    /// <summary>
    /// A null value maps to default(CellType), which the Read ignores anyway.
    /// </summary>
    internal static object ReadCellType(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(GameModel.CellType), reader);
        return Read((GameModel.CellType)value, reader);
    }

    /// <summary>
    /// A null value maps to default(EffectType), which the Read ignores anyway.
    /// </summary>
    internal static object ReadEffectType(object value, ProtoReader reader)
    {
        if (value == null) return Read(default(GameModel.EffectType), reader);
        return Read((GameModel.EffectType)value, reader);
    }
}
