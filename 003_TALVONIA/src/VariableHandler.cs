/*
 * Keeps local models of an appliance's variables and regulations and exchanges them over a packet
 * protocol. It answers requests addressed to it, and it also reads values that other targets
 * stream to it. ParseMessage is the entry point for incoming packets. Requests addressed to
 * DeviceAddress change selection or timing state and are acknowledged, sometimes followed by a
 * publication, while feedback stream fragments are collected until complete and then decoded into
 * MachineVariables. Machine variables are built from NKMHandler variable information and sized
 * with metadata fetched through nucleusHandler; device, status and regulation values are
 * serialized and sent through revealHandler or nucleusHandler. A background loop started by
 * IsPeriodicDataEnabled republishes the selected device variables every PublicationPeriod
 * milliseconds until it is turned off or Dispose runs.
 */
using Newtonsoft.Json;
using TALVONIA.NKMParser;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;
using ZalreLin.Utilities;

namespace TALVONIA
{
    public class VariableHandler : IMessageHandler
    {
        #region Fields

        /// <summary>
        /// Collects PUBLISH_STREAM_DATA feedback fragments across separate ParseMessage calls. It
        /// is emptied after each complete stream, whether or not that stream was applied.
        /// </summary>
        private VariableStreamPacketList variableStreamPacketList = new VariableStreamPacketList();
        /// <summary>
        /// Fixed-variable metadata per target, filled by SelectMachineVariables(target, timeout)
        /// and read by VariableDataSize to learn how many array elements an index carries. A target
        /// with no entry here falls back to counting MachineVariables entries.
        /// </summary>
        private Dictionary<byte, List<VariableMetadata>> machineFixedVariableMetadata = new Dictionary<byte, List<VariableMetadata>>();
        private NucleusHandler nucleusHandler;
        private RevealHandler revealHandler;
        /// <summary>
        /// Backing flag for IsPeriodicDataEnabled; the publishing loop rereads it on every pass, so
        /// clearing it also ends the loop at its next check.
        /// </summary>
        private bool isPeriodicDataEnabled;
        /// <summary>
        /// Replaced on each enable and cancelled on disable; it stays null until periodic data is
        /// first enabled.
        /// </summary>
        private System.Threading.CancellationTokenSource periodicDataCancellationToken;

        #endregion Fields

        #region Properties
        /// <summary>
        /// ParseMessage answers a request only when its Destination equals this address; the value
        /// 0xff turns request handling off entirely.
        /// </summary>
        public byte DeviceAddress { get; set; } = 13;
        /// <summary>
        /// Delay in milliseconds between periodic publications. SETUP_PERIODIC_PUBLICATION only
        /// accepts values of 10 or more, while direct assignment is not checked.
        /// </summary>
        public int PublicationPeriod { get; set; } = 300;
        /// <summary>
        /// Bindable working sets. Status and regulation entries are rebuilt by their Select
        /// methods, device entries are added by hand, and machine entries are grouped per target
        /// through VariableData.Source. Each entry is one index/offset pair, so an array variable
        /// appears once per element.
        /// </summary>
        public ObservableCollection<VariableHandler.VariableData> StatusVariables { get; } = new ObservableCollection<VariableData>();
        public ObservableCollection<VariableHandler.VariableData> DeviceVariables { get; } = new ObservableCollection<VariableData>();
        public ObservableCollection<VariableHandler.VariableData> MachineVariables { get; } = new ObservableCollection<VariableData>();
        public ObservableCollection<VariableHandler.RegulationData> Regulations { get; } = new ObservableCollection<RegulationData>();
        /// <summary>
        /// Source of product variable definitions and regulation references; the stream constructor
        /// replaces it with one parsed from the label file.
        /// </summary>
        public NKMHandler NKMHandler { get; private set; }
        public bool IsPeriodicDataEnabled
        {
            get { return isPeriodicDataEnabled; }
            // Only a real change acts: enabling twice does not start a second loop, and disabling
            // while already off touches no token, which is why Dispose does nothing before any
            // enable.
            set
            {
                if (isPeriodicDataEnabled != value)
                {
                    isPeriodicDataEnabled = value;

                    if (value)
                    {
                        // A fresh source for each enable; the previous one is left in its
                        // cancelled state.
                        periodicDataCancellationToken = new System.Threading.CancellationTokenSource();
                        // The loop keeps its own reference to this token source, so a later
                        // re-enable that assigns a new source to the field cannot revive a loop
                        // that was already told to stop.
                        System.Threading.CancellationTokenSource loopCancellation = periodicDataCancellationToken;
                        // Sequence byte passed as the first stream byte of each publication; it
                        // wraps from 255 back to 0.
                        byte count = 0;
                        Task.Run(async () =>
                        {
                            while (isPeriodicDataEnabled && !loopCancellation.IsCancellationRequested)
                            {
                                // Waits PublicationPeriod before each send, so the first
                                // publication comes one period after enabling, and a period change
                                // takes effect on the next pass.
                                Task.Delay(PublicationPeriod, loopCancellation.Token).Wait();
                                await PublishDeviceVariables(count);
                                count++;
                            }
                        });
                    }
                    else
                    {
                        // Signals the running loop's token; by this point isPeriodicDataEnabled is
                        // already false as well.
                        periodicDataCancellationToken.Cancel();
                    }
                }
            }
        }
        /// <summary>
        /// Chooses which variable set GetVariableInformation returns, and is sent along with status
        /// and regulation publications.
        /// </summary>
        public byte ProductType { get; set; }
        #endregion Properties

        #region Machine Variables Methods
        /// <summary>
        /// Number of bytes one stream record for index occupies. With stored metadata for target,
        /// it is NumberOfArrayElements times the VarSize of the first MachineVariables entry with
        /// that index. Without metadata, it is the count of MachineVariables entries with that
        /// index times the first one's VarSize, so 4 entries of VarSize 2 give 8. An index missing
        /// from the checked collections throws, which aborts the whole stream decode.
        /// </summary>
        private int VariableDataSize(byte target, byte index)
        {
            if (!machineFixedVariableMetadata.ContainsKey(target))
            {
                if (!MachineVariables.Any(v => v.VariableInfo.Index == index))
                {
                    throw new Exception($"Index {index} not found. Call SelectMachineVariables for target {target} to re-index this target variables or add this VariableInfo manually.");
                }

                IEnumerable<VariableData> arrayVariableData = MachineVariables.Where(i => i.VariableInfo.Index == index);

                return arrayVariableData.Count() * arrayVariableData.First().VariableInfo.VarSize;
            }

            if (!machineFixedVariableMetadata[target].Any(v => v.Index == index) ||
                !MachineVariables.Any(v => v.VariableInfo.Index == index))
            {
                throw new Exception($"Index {index} not found. Call SelectMachineVariables for target {target} to re-index this target variables or add this VariableInfo manually.");
            }

            return machineFixedVariableMetadata[target].Single(v => v.Index == index).NumberOfArrayElements *
                        MachineVariables.First(v => v.VariableInfo.Index == index).VariableInfo.VarSize;
        }

        /// <summary>
        /// Decodes a stream of records, each laid out as one index byte followed by
        /// VariableDataSize bytes. With index 3 sized 2 and index 7 sized 1, the stream [3, a, b,
        /// 7, c] yields [a, b] for index 3 at position 0, then [c] for index 7 at position 3, and
        /// ends at position 5. The returned flag is only the last record's result.
        /// </summary>
        public async Task<bool> SetMachineVariableFromStream(byte source, byte[] streamData)
        {
            return await Task.Run(() =>
            {
                bool success = false;
                int stepCounter = 0;
                int size = 0;

                for (int i = 0; i < streamData.Length; )
                {
                    byte index = streamData[i];

                    size = VariableDataSize(source, index);

                    // Stops when fewer bytes remain after the index byte than the record needs,
                    // leaving the rest of the stream unread.
                    if (size > streamData.Length - (i + 1))
                    {
                        break;
                    }

                    byte[] value = streamData.Skip(i + 1).Take(size).ToArray();

                    stepCounter = size;
                    // Blocks on the setter so records are applied strictly in stream order before
                    // the next index byte is read.
                    success = SetMachineVariable(source, index, value).GetAwaiter().GetResult();

                    // Skips the index byte plus the value bytes.
                    i += stepCounter + 1;
                }

                return success;
            });
        }

        /// <summary>
        /// Splits value across every MachineVariables entry of this source and index in ascending
        /// Offset order, giving each entry VarSize consecutive bytes. With three 2-byte entries and
        /// a 5-byte value, the first two take bytes 0-1 and 2-3; the third would need bytes 4-5, so
        /// the loop stops there. Returns true when at least one entry was written.
        /// </summary>
        public async Task<bool> SetMachineVariable(byte source, byte index, byte[] value)
        {
            return await Task.Run(() =>
            {
                bool success = false;
                int dataCount = 0;

                foreach (VariableData machineVar in MachineVariables.Where(i => i.VariableInfo.Index == index && i.Source == source).OrderBy(i => i.VariableInfo.Offset))
                {
                    if (dataCount >= value.Length || dataCount + machineVar.VariableInfo.VarSize > value.Length)
                    {
                        break;
                    }

                    // SetValue reads the bytes in host byte order through BitConverter, then
                    // converts them through the Value setter.
                    machineVar.SetValue(value, dataCount);
                    dataCount += machineVar.VariableInfo.VarSize;

                    success = true;
                }

                return success;
            });
        }

        /// <summary>
        /// Fetches all fixed-variable metadata of target, caches it for VariableDataSize, then
        /// rebuilds that target's machine variables from every index in it. On any result other
        /// than READY, nothing is cached or changed and no error is raised.
        /// </summary>
        public async Task SelectMachineVariables(byte target, int timeout = 2000)
        {
            AllFixedVariableMetadata allVarMetadata = await nucleusHandler.RequestAllFixedVariableMetadata(target, timeout);

            if (allVarMetadata.RequestResult == RequestDataResult.READY)
            {
                if (machineFixedVariableMetadata.ContainsKey(target))
                {
                    // Re-fetching replaces the cached list, so later size calculations follow the
                    // latest metadata.
                    machineFixedVariableMetadata[target] = allVarMetadata.VariablesMetadata;
                }
                else
                {
                    machineFixedVariableMetadata.Add(target, allVarMetadata.VariablesMetadata);
                }

                await SelectMachineVariables(target, allVarMetadata.VariablesMetadata.Select(i => i.Index).ToArray());
            }
        }

        /// <summary>
        /// Replaces target's machine variables with the NKMHandler definitions for the given ids.
        /// An id with no definition adds nothing, and an id with several definitions, one per
        /// offset, adds each of them.
        /// </summary>
        public async Task SelectMachineVariables(byte target, byte[] variableIds)
        {
            await Task.Run(() =>
            {
                // Definitions are looked up for the current ProductType, so ProductType has to be
                // set before selecting.
                List<VariableInfo> machineVarInfo = NKMHandler.GetVariableInformation(ProductType);

                // Enumerates a ToList snapshot because removing from an ObservableCollection while
                // enumerating it directly throws InvalidOperationException.
                foreach (VariableData vData in MachineVariables.ToList().Where(i => i.Source == target))
                {
                    MachineVariables.Remove(vData);
                }

                foreach (byte id in variableIds)
                {
                    foreach (VariableInfo vInfo in machineVarInfo.Where(i => i.Index == id).ToArray())
                    {
                        // AddMachineVariable throws when an entry with the same Index and Offset
                        // already exists anywhere in MachineVariables, so a repeated id in
                        // variableIds stops the rebuild partway.
                        AddMachineVariable(vInfo, target);
                    }
                }
            });
        }

        /// <summary>
        /// Adds arrayMultiple entries for one definition, each built from its own Clone of varInfo.
        /// Element i gets Offset + i, its MemoryAddress advanced by i times VarSize when an address
        /// exists, and a _i name suffix from the second element on. For Name T, Offset 0, address
        /// 0x100, VarSize 4 and arrayMultiple 3, this yields T at 0x100, T_1 at 0x104 and T_2 at
        /// 0x108, with offsets 0, 1 and 2.
        /// </summary>
        public void AddMachineVariable(VariableInfo varInfo, byte source, bool overrideId = false, int arrayMultiple = 1)
        {
            // With overrideId false, the duplicate check compares Index and Offset over the whole
            // collection, whatever the source; overrideId true allows the duplicate.
            if (!overrideId &&
                MachineVariables.Any(i => i.VariableInfo.Index == varInfo.Index && i.VariableInfo.Offset == varInfo.Offset))
            {
                throw new ArgumentException($"Variable Info ID {varInfo.Index} Offset {varInfo.Offset} already present in Device Variables. Set override ID to true if that is the intention.");
            }

            // Zero or negative counts are treated as a single element.
            if(arrayMultiple < 1)
            {
                arrayMultiple = 1;
            }

            for (uint i = 0; i < arrayMultiple; i++)
            {
                VariableInfo adjVarInfo = varInfo.Clone();
                adjVarInfo.Offset = adjVarInfo.Offset + i;

                if(adjVarInfo.MemoryAddress.HasValue)
                {
                    adjVarInfo.MemoryAddress = adjVarInfo.MemoryAddress.Value + (adjVarInfo.VarSize * i);
                }

                if(i > 0)
                {
                    adjVarInfo.Name = $"{adjVarInfo.Name}_{i}";
                }

                VariableData varData = new VariableData()
                {
                    VariableInfo = adjVarInfo,
                    Source = source
                };

                // Sets the value to 0 converted to the entry's type; this throws when DataType is
                // 0.
                varData.InitializeValue();
                MachineVariables.Add(varData);
            }
        }

        /// <summary>
        /// Returns each selected index of target once, in first-seen order, as bytes;
        /// VariableDataIndexComparer collapses the array elements that share an index.
        /// </summary>
        [ScriptIgnore()]
        public byte[] GetSelectedMachineVariablesIndexes(byte target)
        {
            return MachineVariables.Where(i => i.Source == target && i.IsSelected).Distinct(new VariableDataIndexComparer())
                                    .Select(i => (byte)i.VariableInfo.Index).ToArray();
        }

        /// <summary>
        /// Returns the selected entries of target as a snapshot array, one item per element.
        /// </summary>
        public async Task<VariableData[]> GetSelectedMachineVariables(byte target)
        {
            return await Task.Run(() => { return MachineVariables.Where(i => i.Source == target && i.IsSelected).ToArray(); });
        }

        /// <summary>
        /// Sets the selection flag on every element of target with this index and returns how many
        /// matched; 0 means the index is unknown for that target.
        /// </summary>
        public async Task<int> SetSelectedMachineVariables(byte target, byte index, bool isSelected)
        {
            return await Task.Run(() =>
            {
                int count = 0;
                foreach (VariableData vInfo in MachineVariables.Where(i => i.Source == target && i.VariableInfo.Index == index))
                {
                    vInfo.IsSelected = isSelected;
                    count++;
                }

                return count;
            });
        }

        /// <summary>
        /// Narrows the match to one element by offset. The count is normally 0 or 1, but can be
        /// higher when duplicates were added with overrideId.
        /// </summary>
        public async Task<int> SetSelectedMachineVariables(byte target, byte index, byte offset, bool isSelected)
        {
            return await Task.Run(() =>
            {
                int count = 0;
                foreach (VariableData vInfo in MachineVariables.Where(i => i.Source == target && i.VariableInfo.Index == index && i.VariableInfo.Offset == offset))
                {
                    vInfo.IsSelected = isSelected;
                    count++;
                }

                return count;
            });
        }

        /// <summary>
        /// Matches on exact, case-sensitive Name, so suffixed element names from
        /// AddMachineVariable, such as T_1, must be given in full.
        /// </summary>
        public async Task<int> SetSelectedMachineVariables(byte target, string name, bool isSelected)
        {
            return await Task.Run(() =>
            {
                int count = 0;
                foreach (VariableData vInfo in MachineVariables.Where(i => i.Source == target && i.VariableInfo.Name.Equals(name)))
                {
                    vInfo.IsSelected = isSelected;
                    count++;
                }

                return count;
            });
        }
        #endregion Machine Variables Methods

        #region Feedback Methods
        /// <summary>
        /// Asks target to select the indexes that are currently marked selected locally, as
        /// computed by GetSelectedMachineVariablesIndexes.
        /// </summary>
        public async Task<RevealAck> SelectSpecificMachineVariables(byte target, int timeout = 2000)
        {
            return await nucleusHandler.SelectSpecificVariables(target, GetSelectedMachineVariablesIndexes(target), timeout);
        }

        /// <summary>
        /// With enable, renumbers the selected memory-mapped indexes above the target's fixed
        /// variables, clears the target's existing definitions, then defines one memory-mapped
        /// variable per renumbered index. It stops at the first reply that is not READY and returns
        /// that reply. Without enable, it only clears the definitions. A failed variable-count
        /// request comes back as a RevealAck carrying that result.
        /// </summary>
        public async Task<RevealAck> ConfigureSelectedMemoryMappedVariables(byte target, bool enable, int timeout = 2000)
        {
            RevealAck result = new RevealAck();

            if (enable)
            {
                // The fixed-variable count decides where the renumbered indexes start.
                NumberOfVariables numOfVars = await nucleusHandler.RequestNumberOfVariables(target, timeout);
                if (numOfVars.RequestResult != RequestDataResult.READY)
                {
                    result.RequestResult = numOfVars.RequestResult;
                    return result;
                }

                // Runs before the query below is enumerated, so the definitions sent use the new
                // indexes.
                FixMemoryMappedIndexes(target, numOfVars);

                // Lazy query; it is enumerated inside the loop, after the renumbering and after
                // the undefine call have completed.
                var distinctMachineVars = MachineVariables.Where(i => i.Source == target && i.IsSelected && i.VariableInfo.MemoryAddress.HasValue)
                                                          .Distinct(new VariableDataIndexComparer());

                // Clears the definitions before any new ones are sent. A failure here is returned
                // either by the first loop check or, when there is nothing to define, at the end.
                result = await nucleusHandler.UndefineMemoryMappedVariable(target, new byte[] { 0xff }, timeout);

                foreach (VariableData item in distinctMachineVars)
                {
                    if (result.RequestResult != RequestDataResult.READY)
                    {
                        return result;
                    }

                    // Byte length of the variable: the number of entries with this index times
                    // VarSize, so 3 elements of VarSize 4 give 12. The cast keeps only the low 8
                    // bits.
                    byte varCount = (byte)(MachineVariables.Where(i => i.VariableInfo.Index == item.VariableInfo.Index).Count() * item.VariableInfo.VarSize);

                    result = await nucleusHandler.DefineMemoryMappedVariable(target, (byte)item.VariableInfo.Index, varCount,
                                                                                (int)item.VariableInfo.MemoryAddress.Value, timeout);

                    if (result.RequestResult != RequestDataResult.READY)
                    {
                        return result;
                    }
                }
            }
            else
            {
                result = await nucleusHandler.UndefineMemoryMappedVariable(target, new byte[] { 0xff }, timeout);
            }

            return result;
        }

        /// <summary>
        /// Gives each distinct selected memory-mapped index of target a new number, starting at
        /// NumberOfFixedVariables + 1 and rising in ascending order of the old index. With 20 fixed
        /// variables and selected indexes 7 and 3, index 3 becomes 21 and index 7 becomes 22. Every
        /// entry of target with the old index is renumbered, selected or not.
        /// </summary>
        private void FixMemoryMappedIndexes(byte target, NumberOfVariables numOfVars)
        {
            var diffOffsets = MachineVariables.Where(i => i.Source == target && i.IsSelected && i.VariableInfo.MemoryAddress.HasValue)
                                                        .Distinct(new VariableDataIndexComparer())
                                                        .OrderBy(i => i.VariableInfo.Index)
                                                        .ThenBy(i => i.VariableInfo.Index);

            uint start = numOfVars.NumberOfFixedVariables + 1u;

            // The outer ToList builds every group before any index is rewritten. If evaluated
            // lazily, a group query would run after earlier renumbering and could pick up entries
            // whose new index equals a later old index.
            foreach (List<VariableData> group in diffOffsets.Select(d => MachineVariables.Where(i => i.Source == target && i.VariableInfo.Index == d.VariableInfo.Index).ToList()).ToList())
            {
                foreach (VariableData varData in group)
                {
                    varData.VariableInfo.Index = start;
                }

                start++;
            }
        }
        #endregion Feedback Methods

        #region Device Variables Methods 
        /// <summary>
        /// Adds one device entry using varInfo itself, with no Clone and no source. A duplicate
        /// Index and Offset throws unless overrideId is true, and the value starts at 0 of the
        /// entry's type.
        /// </summary>
        public void AddDeviceVariable(VariableInfo varInfo, bool overrideId = false)
        {
            if (!overrideId &&
                DeviceVariables.Any(i => i.VariableInfo.Index == varInfo.Index && i.VariableInfo.Offset == varInfo.Offset))
            {
                throw new ArgumentException($"Variable Info ID {varInfo.Index} Offset {varInfo.Offset} already present in Device Variables. Set override ID to true if that is the intention.");
            }

            VariableData varData = new VariableData()
            {
                VariableInfo = varInfo,
            };

            varData.InitializeValue();
            DeviceVariables.Add(varData);
        }

        /// <summary>
        /// Writes the entry with this index and offset; an unknown pair is ignored without notice.
        /// The value goes through the Value setter's type conversion, which can throw on
        /// incompatible input.
        /// </summary>
        public void SetDeviceVariable(byte index, byte offset, object value)
        {
            VariableData vData = DeviceVariables.FirstOrDefault(i => i.VariableInfo.Index == index && i.VariableInfo.Offset == offset);

            if (vData != null)
            {
                vData.Value = value;
            }
        }

        /// <summary>
        /// Assigns values to the entries of index in ascending Offset order, one array element
        /// each. Extra array elements are ignored, and a short array leaves the remaining entries
        /// unchanged. Returns false when nothing was written, including for an empty array.
        /// </summary>
        public bool SetDeviceVariable(byte index, object[] value)
        {
            bool setVarSucceded = false;
            int varCount = 0;

            foreach (VariableData vData in DeviceVariables.Where(i => i.VariableInfo.Index == index).OrderBy(i => i.VariableInfo.Offset))
            {
                if (varCount >= value.Length)
                {
                    break;
                }

                vData.Value = value[varCount++];
                setVarSucceded = true;
            }

            return setVarSucceded;
        }

        /// <summary>
        /// Returns false when no device entry has this index; ParseMessage turns that into
        /// UNSUP_INVALID_PARAM.
        /// </summary>
        public bool SelectDeviceVariable(byte index, bool select)
        {
            bool setVarSucceded = false;

            foreach (VariableData vData in DeviceVariables.Where(i => i.VariableInfo.Index == index))
            {
                vData.IsSelected = select;
                setVarSucceded = true;
            }

            return setVarSucceded;
        }

        public void SelectAllDeviceVariables(bool select)
        {
            foreach (VariableData vData in DeviceVariables)
            {
                vData.IsSelected = select;
            }
        }
        #endregion Device Variables Methods 

        #region Acknowledgment Methods
        /// <summary>
        /// Serializes the selected device variables into one stream, sends it in chunks, then sends
        /// a closing packet with a checksum. The stream starts with packageCount, then for each
        /// index one index byte followed by that index's element bytes. Each chunk payload is the
        /// two bytes GetHigherByte and GetLowerByte give for its start offset, plus up to
        /// maxPackageSize stream bytes. A chunk acknowledged with anything other than READY ends
        /// the method with that acknowledgment.
        /// </summary>
        public async Task<RevealAck> PublishDeviceVariables(byte packageCount, ushort maxPackageSize = 128)
        {
            List<byte> varStream = new List<byte> { packageCount };

            int lastVarIndex = -1;

            // Only selected entries are included, ordered by index and then offset, so the
            // elements of one index are contiguous and in offset order.
            foreach (VariableData vData in DeviceVariables.Where(i => i.IsSelected).OrderBy(i => i.VariableInfo.Index).ThenBy(i => i.VariableInfo.Offset))
            {
                // The index byte is written only when the index changes, so all array elements of
                // one index follow a single header byte.
                if (lastVarIndex != vData.VariableInfo.Index)
                {
                    lastVarIndex = (int)vData.VariableInfo.Index;
                    varStream.Add((byte)lastVarIndex);
                }

                // ToByteArray with its default requests little-endian order.
                varStream.AddRange(vData.ToByteArray());
            }

            ushort offset = 0;
            RevealAck result = new RevealAck();

            RevealPacket revealPkg = new RevealPacket(10, 4, 0, 15, true, new byte[0]);

            // Ceiling of the stream length over maxPackageSize: 300 bytes at 128 give 2 full
            // chunks plus one for the remaining 44 bytes, at offsets 0, 128 and 256.
            int numberOfPackages = varStream.Count / maxPackageSize;
            numberOfPackages += varStream.Count > 0 ? varStream.Count % maxPackageSize > 0 ? 1 : 0 : 0;

            for (int i = 0; i < numberOfPackages; i++)
            {
                offset = (ushort)(i * maxPackageSize);

                List<byte> payload = new List<byte> { offset.GetHigherByte(), offset.GetLowerByte() };
                payload.AddRange(varStream.Skip(offset).Take(maxPackageSize));

                revealPkg.PayLoad = payload.ToArray();
                // Every data chunk is flagged as having more to follow; only the closing checksum
                // packet clears the flag.
                revealPkg.MoreMessagePending = true;

                // The same packet object is reused, and each send is awaited before its payload is
                // replaced.
                result = await revealHandler.SendMessage(revealPkg, 2000);

                if (result.RequestResult != RequestDataResult.READY)
                {
                    return result;
                }
            }

            // Sum of all stream bytes, including packageCount and the index bytes; only the low
            // byte is sent. For the stream 3, 1, 200, 100, the sum is 304 and the byte sent is 48.
            ushort checksum = 0;
            foreach (byte b in varStream)
            {
                checksum += b;
            }

            // The 0xff, 0xff marker sits where data chunks carry their offset.
            revealPkg.PayLoad = new byte[] { 0xff, 0xff, (byte)checksum };
            revealPkg.MoreMessagePending = false;

            result = await revealHandler.SendMessage(revealPkg, 2000);

            return result;
        }

        /// <summary>
        /// Answers a metadata request. For a single variableId it sends one packet with that id
        /// and, when entries exist, their count, the data type and the bytes of the index; an
        /// unknown id gets a packet with the id alone. For 0xff it concatenates such a record for
        /// every distinct index and lets GetRevealPackets split it, stopping at the first
        /// acknowledgment that is not READY.
        /// </summary>
        public async Task<RevealAck> PublishDeviceVariablesMetadata(byte variableId, ushort maxPackageSize = 128)
        {
            RevealAck result = new RevealAck();
            RevealPacket revealPkg = new RevealPacket(10, 14, 0, 15, true, new byte[0]);

            List<byte> payload = new List<byte>();

            if (variableId != 0xff)
            {
                payload.Add(variableId);
                IEnumerable<VariableData> varData = DeviceVariables.Where(i => i.VariableInfo.Index == variableId);
                int varCount = varData.Count();

                if (varCount > 0)
                {
                    // The count is the number of elements with this index, cast to one byte.
                    payload.Add((byte)varCount);
                    payload.Add((byte)varData.First().VariableInfo.DataType);
                    // The index appears twice in the record: as the leading byte, and again as the
                    // full BitConverter bytes of Index after FixEndianess(false).
                    payload.AddRange(BitConverter.GetBytes(varData.First().VariableInfo.Index).FixEndianess(false));
                }

                revealPkg.PayLoad = payload.ToArray();

                return await revealHandler.SendMessage(revealPkg, 2000);
            }


            // Distinct with VariableDataIndexComparer yields the first entry of each index in
            // collection order, so records follow the order in which indexes were first added.
            foreach (VariableData item in DeviceVariables.Distinct(new VariableDataIndexComparer()))
            {
                int varCount = DeviceVariables.Count(i => i.VariableInfo.Index == item.VariableInfo.Index);

                payload.Add((byte)item.VariableInfo.Index);
                payload.Add((byte)varCount);
                payload.Add((byte)item.VariableInfo.DataType);
                payload.AddRange(BitConverter.GetBytes(item.VariableInfo.Index).FixEndianess(false));
            }

            // If GetRevealPackets yields no packets, this default acknowledgment is returned
            // unchanged.
            RevealAck revealAck = new RevealAck();

            foreach (RevealPacket revealPackageAux in await revealHandler.GetRevealPackets(10, 14, 0, 15, true, payload.ToArray(), 128))
            {
                revealAck = await revealHandler.SendMessage(revealPackageAux, 2000);

                if (revealAck.RequestResult != RequestDataResult.READY)
                {
                    break;
                }
            }

            return revealAck;
        }

        /// <summary>
        /// True for 0xff or for any index present among the device variables.
        /// </summary>
        private bool CheckDeviceVariable(byte variableId)
        {
            return variableId == 0xff || DeviceVariables.Any(i => i.VariableInfo.Index == variableId);
        }
        #endregion Acknowledgment Methods

        #region Regulation Methods

        /// <summary>
        /// Rebuilds Regulations from records of at least two bytes; shorter records and reference
        /// ids missing from the configuration are skipped. The id is the low seven bits of the
        /// first byte and the compartment is the top two bits of the second, so the record 0x85,
        /// 0xC5 gives id 5 and compartment 3.
        /// </summary>
        [ScriptIgnore()]
        public void SelectRegulations(List<byte[]> regulationsDisplacements)
        {
            List<Regulation> refRegulations = NKMHandler.Configurations.Regulations;

            Regulations.Clear();

            foreach (byte[] item in regulationsDisplacements)
            {
                if (item.Length >= 2)
                {
                    Regulation reg = refRegulations.FirstOrDefault(i => i.ReferenceId == (item[0] & 0x7f));

                    if (reg != null)
                    {
                        Regulations.Add(new RegulationData()
                        {
                            Id = (byte)reg.ReferenceId,
                            Name = reg.Name,
                            Compartment = (byte)((item[1] >> 6) & 0x3) //from bit 6 to 7
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds Regulations from pairs of a compartment byte followed by an id byte. An id
        /// missing from the configuration makes First throw, and an odd length makes the last pair
        /// read past the array. In both cases the entries added before the failure remain, since
        /// the list was cleared first.
        /// </summary>
        public async Task SelectRegulations(byte[] targetAndRegulations)
        {
            await Task.Run(() =>
            {
                List<Regulation> refRegulations = NKMHandler.Configurations.Regulations;

                Regulations.Clear();

                for (int i = 0; i < targetAndRegulations.Length; i += 2)
                {
                    Regulation reg = refRegulations.First(r => r.ReferenceId == targetAndRegulations[i + 1]);

                    Regulations.Add(new RegulationData()
                    {
                        Id = targetAndRegulations[i + 1],
                        Name = reg.Name,
                        Compartment = targetAndRegulations[i]
                    });
                }
            });
        }

        /// <summary>
        /// Writes through RegulationData.Value on the first entry with this id, so a frozen
        /// regulation records only the client value. Returns false for an unknown id.
        /// </summary>
        public async Task<bool> SetRegulation(byte id, byte value)
        {
            return await Task.Run(() =>
            {
                RegulationData regData = Regulations.FirstOrDefault(i => i.Id == id);

                if (regData != null)
                {
                    regData.Value = value;
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Same as the id overload, but matched by exact Name.
        /// </summary>
        public async Task<bool> SetRegulation(string name, byte value)
        {
            return await Task.Run(() =>
            {
                RegulationData regData = Regulations.FirstOrDefault(i => i.Name == name);

                if (regData != null)
                {
                    regData.Value = value;
                    return true;
                }

                return false;
            });
        }
        #endregion Regulation Methods

        #region Acknowledgment Methods
        /// <summary>
        /// Sends the implementer values in Regulations order, so frozen entries report their held
        /// value rather than the last client request.
        /// </summary>
        public async Task<RevealAck> PublishRegulations()
        {
            return await nucleusHandler.PublishRegulations(15, ProductType, Regulations.Select(i => i.ImplementerValue).ToArray());
        }
        #endregion Acknowledgment Methods

        #region Class Constructors
        /// <summary>
        /// Parses the label file into a new NKMHandler, which supplies Configurations for
        /// regulations and status, and GetVariableInformation for machine and status variables.
        /// </summary>
        public VariableHandler(NucleusHandler nucleusHandler, RevealHandler revealHandler, Stream XMLStream) : this(nucleusHandler, revealHandler)
        {
            NKMHandler = new NKMHandler();
            NKMHandler.LabelFileParser(XMLStream);
        }

        /// <summary>
        /// Without a label stream, NKMHandler is left unparsed; SelectStatusVariables checks for
        /// missing Configurations and throws.
        /// </summary>
        public VariableHandler(NucleusHandler nucleusHandler, RevealHandler revealHandler)
        {
            NKMHandler = new NKMHandler();
            this.revealHandler = revealHandler;
            this.nucleusHandler = nucleusHandler;
        }
        #endregion Class Constructors


        #region Status Variables
        /// <summary>
        /// Concatenates the status values in list order with isLittleEndian false, so multi-byte
        /// values go out most significant byte first: a UInt16 0x1234 becomes 12 34.
        /// </summary>
        public async Task<RevealAck> PublishStatusVariables()
        {
            return await nucleusHandler.PublishStatus(15, ProductType, ToByteArray(StatusVariables.ToArray(), false));
        }

        /// <summary>
        /// Reads statusDisplacement as index/offset pairs, replaces StatusVariables with the
        /// matching definitions for ProductType, then gives each one a zero value. Pairs with no
        /// definition are skipped. An odd length makes the last pair read past the array before the
        /// list is cleared.
        /// </summary>
        public async Task SelectStatusVariables(byte[] statusDisplacement)
        {
            if (NKMHandler?.Configurations == null)
            {
                throw new Exception("NKMHandler does not have configurations set.");
            }

            await Task.Run(() =>
            {
                List<Tuple<byte, byte>> variables = new List<Tuple<byte, byte>>();

                for (int i = 0; i < statusDisplacement.Length; i += 2)
                {
                    variables.Add(new Tuple<byte, byte>(statusDisplacement[i], statusDisplacement[i + 1]));
                }

                StatusVariables.Clear();

                List<VariableInfo> refVariableInfo = NKMHandler.GetVariableInformation(ProductType);

                foreach (Tuple<byte, byte> item in variables)
                {
                    // FirstOrDefault takes the first definition matching both index and offset for
                    // each pair.
                    VariableInfo mappedVar = refVariableInfo.FirstOrDefault(i => i.Index == item.Item1 && i.Offset == item.Item2);

                    if (mappedVar != null)
                    {
                        StatusVariables.Add(new VariableData { VariableInfo = mappedVar });
                    }
                }

                // Values are initialized only after the whole list is built, so an entry with
                // DataType 0 throws after the list has already been filled.
                foreach (VariableData item in StatusVariables)
                {
                    item.InitializeValue();
                }
            });
        }

        /// <summary>
        /// Returns false when no status entry has this index and offset; otherwise the value is
        /// converted to the entry's type.
        /// </summary>
        public async Task<bool> SetStatusVariable(byte index, byte offset, object value)
        {
            return await Task.Run(() =>
            {
                VariableData varData = StatusVariables.FirstOrDefault(i => i.VariableInfo.Index == index && i.VariableInfo.Offset == offset);

                if (varData != null)
                {
                    varData.Value = value;
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Matches the first entry whose Name is exactly this string.
        /// </summary>
        public async Task<bool> SetStatusVariable(string name, object value)
        {
            return await Task.Run(() =>
            {
                VariableData varData = StatusVariables.FirstOrDefault(i => i.VariableInfo.Name.Equals(name));

                if (varData != null)
                {
                    varData.Value = value;
                    return true;
                }

                return false;
            });
        }
        #endregion Status Variables

        #region Byte Array Convertion Methods
        /// <summary>
        /// Concatenates each entry's bytes in array order, each converted to the requested byte
        /// order.
        /// </summary>
        public byte[] ToByteArray(VariableData[] varDataList, bool isLittleEndian = true)
        {
            return Flatten(varDataList.Select(i => i.ToByteArray(isLittleEndian)).ToArray());
        }

        private byte[] Flatten(byte[][] byteArray)
        {
            List<byte> byteList = new List<byte>();

            foreach (byte[] data in byteArray)
            {
                byteList.AddRange(data);
            }

            return byteList.ToArray();
        }
        #endregion Byte Array Convertion Methods

        #region Nucleus Parser
        /// <summary>
        /// Handles only packets that parse as reveal packets from a SimplePeltarenPacket. Requests
        /// addressed to DeviceAddress are acted on and then acknowledged with the chosen result;
        /// feedback stream data is collected from any source. Everything else is ignored.
        /// </summary>
        public void ParseMessage(IMessage message)
        {
            if (message is SimplePeltarenPacket)
            {
                RevealPacket revealPackage = new RevealPacket();

                if (revealPackage.ParseSimplePeltarenMessage(message as SimplePeltarenPacket))
                {
                    if (!revealPackage.IsFeedback)
                    {
                        if (DeviceAddress != 0xff && DeviceAddress == revealPackage.Destination)
                        {
                            // Stays READY unless a case rejects the opcode or a parameter.
                            RequestDataResult result = RequestDataResult.READY;
                            // Work that must follow the acknowledgment, such as a publication the
                            // request asks for, is deferred in this action.
                            Action processAfterSendRequestAck = null;

                            switch ((API_NUMBER)revealPackage.API)
                            {
                                case API_NUMBER.API010:
                                    switch ((OPCODES_API010)revealPackage.OpCode)
                                    {
                                        case OPCODES_API010.REQUEST_SPECIFIC_VARIABLE:
                                            result = RequestDataResult.UNSUP_OP_CODE;
                                            break;

                                        case OPCODES_API010.ENABLE_PERIODIC_DATA:
                                            if (revealPackage.PayLoad != null && revealPackage.PayLoad.Length > 0)
                                            {
                                                // Any nonzero first byte turns periodic publication
                                                // on, and zero turns it off.
                                                IsPeriodicDataEnabled = revealPackage.PayLoad[0] > 0;
                                            }
                                            else
                                            {
                                                result = RequestDataResult.UNSUP_INVALID_PARAM;
                                            }
                                            break;

                                        case OPCODES_API010.DESELECT_ALL_VARIABLES:
                                            SelectAllDeviceVariables(false);
                                            break;

                                        case OPCODES_API010.SELECT_ALL_VARIABLES:
                                            SelectAllDeviceVariables(true);
                                            break;

                                        case OPCODES_API010.DESELECT_SPECIFIC_VARIABLES:

                                            // Each payload byte is an index. An unknown one marks
                                            // the request invalid, but the known ones are still
                                            // deselected.
                                            foreach (byte varId in revealPackage.PayLoad)
                                            {
                                                if (!SelectDeviceVariable(varId, false))
                                                {
                                                    result = RequestDataResult.UNSUP_INVALID_PARAM;
                                                }
                                            }

                                            break;

                                        case OPCODES_API010.SELECT_SPECIFIC_VARIABLES:

                                            // As above, known indexes are selected even when
                                            // another one in the payload is unknown.
                                            foreach (byte varId in revealPackage.PayLoad)
                                            {
                                                if (!SelectDeviceVariable(varId, true))
                                                {
                                                    result = RequestDataResult.UNSUP_INVALID_PARAM;
                                                }
                                            }

                                            break;

                                        case OPCODES_API010.SETUP_PERIODIC_PUBLICATION:
                                            // At least three bytes are required because the period
                                            // is read from bytes 1 and 2.
                                            if (revealPackage.PayLoad == null || revealPackage.PayLoad.Length < 3)
                                            {
                                                result = RequestDataResult.UNSUP_INVALID_PARAM;
                                                break;
                                            }
                                            // The period comes from payload bytes 1 and 2, passed
                                            // through FixEndianess(false) before conversion; byte
                                            // 0 is not read. A period below 10, such as 5, is
                                            // rejected, and PublicationPeriod keeps its value.
                                            ushort period = BitConverter.ToUInt16(revealPackage.PayLoad.Skip(1).Take(2).ToArray().FixEndianess(false), 0);
                                            if (period >= 10)
                                            {
                                                PublicationPeriod = period;
                                            }
                                            else
                                            {
                                                result = RequestDataResult.UNSUP_INVALID_PARAM;
                                            }
                                            break;

                                        case OPCODES_API010.REQUEST_NUMBER_OF_VARIABLES:

                                            processAfterSendRequestAck = async () =>
                                            {
                                                // Replies with the number of device entries,
                                                // counting every element, cast to a byte and
                                                // followed by two zero bytes.
                                                await revealHandler.SendMessage(new RevealPacket(10,
                                                                                                 21,
                                                                                                 0,
                                                                                                 15,
                                                                                                 true,
                                                                                                 new byte[] { (byte)DeviceVariables.Count(), 0, 0 }));
                                            };

                                            break;

                                        case OPCODES_API010.REQUEST_FIXED_VARIABLE_METADATA:
                                            if (revealPackage.PayLoad != null && revealPackage.PayLoad.Length > 0)
                                            {
                                                processAfterSendRequestAck = async () =>
                                                {
                                                    // The first payload byte is the variable id, and
                                                    // 0xff asks for all indexes.
                                                    await PublishDeviceVariablesMetadata(revealPackage.PayLoad[0]);
                                                };
                                            }
                                            else
                                            {
                                                result = RequestDataResult.UNSUP_INVALID_PARAM;
                                            }

                                            break;

                                        case OPCODES_API010.PUBLISH_SPECIFIC_VARIABLE:
                                        case OPCODES_API010.PUBLISH_STREAM_DATA:
                                        case OPCODES_API010.DEFINE_MEMORY_MAPPED_VARIABLE:
                                        case OPCODES_API010.CONFIGURE_ONCHANGE_BEHAVIOR:
                                        case OPCODES_API010.PUBLISH_FIXED_VARIABLE_METADATA:
                                        case OPCODES_API010.REQUEST_ACQUISITION_CONFIGURATION:
                                        case OPCODES_API010.PUBLISH_ACQUISITION_CONFIGURATION:
                                        case OPCODES_API010.PUBLISH_NUMBER_OF_VARIABLES:
                                        case OPCODES_API010.WRITE_FIXED_VARIABLE:
                                        default:
                                            result = RequestDataResult.UNSUP_OP_CODE;
                                            break;
                                    }
                                    break;

                                case API_NUMBER.API011:                                    
                                    switch ((OPCODES_API011)revealPackage.OpCode)
                                    {
                                        // The publication uses the StatusVariables values current
                                        // at the moment it runs.
                                        case OPCODES_API011.REQ_PUB_STATUS:
                                            processAfterSendRequestAck = async () => { await PublishStatusVariables(); };
                                            break;

                                        case OPCODES_API011.REQ_PUB_REGULATIONS:
                                            processAfterSendRequestAck = async () => { await PublishRegulations(); };
                                            break;

                                        case OPCODES_API011.SET_REGULATIONS:

                                            int regCount = 0;

                                            // Payload bytes after the first are assigned to
                                            // Regulations in list order. With two regulations and
                                            // payload x, 10, 20, 30, the first two get 10 and 20,
                                            // and the extra 30 marks the request invalid; byte x
                                            // is not read.
                                            foreach (byte regVal in revealPackage.PayLoad.Skip(1))
                                            {
                                                if (Regulations.Count > regCount)
                                                {
                                                    Regulations[regCount++].Value = regVal;
                                                }
                                                else
                                                {
                                                    result = RequestDataResult.UNSUP_INVALID_PARAM;
                                                }
                                            }

                                            break;

                                        case OPCODES_API011.REQ_PUB_IDENT_TABLE:
                                        case OPCODES_API011.REQ_PUB_IDENT_TABLE16B:
                                        case OPCODES_API011.REQ_PUB_MODE:
                                        case OPCODES_API011.MODE_HEARTBEAT:
                                        case OPCODES_API011.REG_POSITION_BY_ID:
                                        case OPCODES_API011.REG_NUM_CYCLES:
                                        case OPCODES_API011.REG_PUB_STATUS_STRUCTURE:
                                        case OPCODES_API011.REG_PUB_FUNCTIONS_ID:
                                        case OPCODES_API011.REG_PUB_CYCLE_NAMES:
                                        default:
                                            result = RequestDataResult.UNSUP_OP_CODE;
                                            break;
                                    }

                                    break;

                                default:
                                    // An unknown API still gets an acknowledgment, carrying
                                    // UNSUPPORTED.
                                    result = RequestDataResult.UNSUPPORTED;
                                    break;
                            }

                            // The acknowledgment task is not awaited, and the deferred action is
                            // started right after it. The two therefore run concurrently, and this
                            // code does not order their packets.
                            Task t = Task.Run(async () => { return await revealHandler.SendAck(revealPackage, result); });

                            if (processAfterSendRequestAck != null)
                            {
                                Task.Run(processAfterSendRequestAck);
                            }

                            return;
                        }
                    }
                    else
                    {
                        // Feedback is not filtered by DeviceAddress; only stream data under API010
                        // is processed.
                        switch ((API_NUMBER)revealPackage.API)
                        {
                            case API_NUMBER.API010:
                                switch ((OPCODES_API010)revealPackage.OpCode)
                                {
                                    case OPCODES_API010.PUBLISH_STREAM_DATA:

                                        // Each fragment is parsed and stored. Once the list
                                        // reports a checksum fragment, it is sorted and, if valid,
                                        // its joined data is decoded for this packet's source.
                                        VariableStreamPacket streamPackage = new VariableStreamPacket();
                                        streamPackage.VariableStreamDataParser(revealPackage);
                                        variableStreamPacketList.Add(streamPackage);

                                        if (variableStreamPacketList.HasChecksum)
                                        {
                                            variableStreamPacketList.Sort();

                                            try
                                            {
                                                if (variableStreamPacketList.IsValid)
                                                {
                                                    // Blocks this call until the decode finishes; an
                                                    // exception such as one for an unknown index
                                                    // surfaces here, after the finally has cleared the
                                                    // list.
                                                    SetMachineVariableFromStream(revealPackage.Source, variableStreamPacketList.StreamData.ToArray()).Wait();
                                                }
                                            }
                                            finally
                                            {
                                                // Clearing in finally drops the fragments even when
                                                // the stream was invalid or decoding threw, so the
                                                // next stream starts empty.
                                                variableStreamPacketList.Clear();
                                            }
                                        }

                                        break;
                                }
                                break;
                        }
                    }
                }
            }
        }
        #endregion Nucleus Parser

        #region IDisposable Support
        /// <summary>
        /// Stops the periodic loop if it is running; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            IsPeriodicDataEnabled = false;
        }
        #endregion IDisposable Support

        #region Data Classes
        /// <summary>
        /// A regulation with two values: ClientValue is what was last requested, and
        /// ImplementerValue is what PublishRegulations reports. While Frozen, requests update only
        /// ClientValue. Each value carries the time of its last change.
        /// </summary>
        public class RegulationData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            private byte implementerValue;
            private byte clientValue;
            private DateTime implementerValueAge;
            private DateTime clientValueAge;
            private bool frozen;
            private byte compartment;
            private byte id;
            private string name;

            public string Name
            {
                get { return name; }
                set
                {
                    if (name != value)
                    {
                        name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }
            public byte Id
            {
                get { return id; }
                set
                {
                    if (id != value)
                    {
                        id = value;
                        OnPropertyChanged("Id");
                    }
                }
            }
            public byte Compartment
            {
                get { return compartment; }
                set
                {
                    if (compartment != value)
                    {
                        compartment = value;
                        OnPropertyChanged("Compartment");
                    }
                }
            }
            public bool Frozen
            {
                get { return frozen; }
                set
                {
                    if (frozen != value)
                    {
                        frozen = value;
                        OnPropertyChanged("Frozen");
                    }
                }
            }
            /// <summary>
            /// Write-only entry point. It raises Value when the request differs from ClientValue,
            /// copies it to ImplementerValue unless Frozen, then stores it as ClientValue. With
            /// Frozen true, ImplementerValue 5 and a write of 9, ClientValue becomes 9 and
            /// ImplementerValue stays 5.
            /// </summary>
            public byte Value
            {
                set
                {
                    if (ClientValue != value)
                    {
                        OnPropertyChanged("Value");
                    }

                    if (!Frozen)
                    {
                        ImplementerValue = value;
                    }

                    ClientValue = value;
                }
            }
            public byte ImplementerValue
            {
                get
                {
                    return implementerValue;
                }
                set
                {
                    if (implementerValue != value)
                    {
                        implementerValue = value;
                        // The age is refreshed only when the value really changes.
                        ImplementerValueAge = DateTime.Now;
                        OnPropertyChanged("ImplementerValue");
                    }
                }
            }
            public byte ClientValue
            {
                get
                {
                    return clientValue;
                }
                set
                {
                    if (clientValue != value)
                    {
                        clientValue = value;
                        ClientValueAge = DateTime.Now;
                        OnPropertyChanged("ClientValue");
                    }
                }
            }
            public DateTime ClientValueAge
            {
                get { return clientValueAge; }
                private set
                {
                    if (clientValueAge != value)
                    {
                        clientValueAge = value;
                        OnPropertyChanged("ClientValueAge");
                    }
                }
            }
            public DateTime ImplementerValueAge
            {
                get { return implementerValueAge; }
                private set
                {
                    if (implementerValueAge != value)
                    {
                        implementerValueAge = value;
                        OnPropertyChanged("ImplementerValueAge");
                    }
                }
            }
        }

        /// <summary>
        /// One element of a variable: its definition, source target, selection flag and current
        /// value, kept in the .NET type chosen by VariableInfo.DataType. Values enter through the
        /// Value setter, which converts them, or through SetValue from raw bytes, and leave through
        /// ToByteArray.
        /// </summary>
        public class VariableData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Backing field of Source; because it is public, writes made to it directly raise no
            /// PropertyChanged.
            /// </summary>
            public byte source;

            private bool isSelected;
            private DateTime valueAge;
            private VariableInfo varInfo = new VariableInfo();
            private object value;

            public byte Source
            {
                get { return source; }
                set
                {
                    if (source != value)
                    {
                        source = value;
                        OnPropertyChanged(nameof(Source));
                    }
                }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        OnPropertyChanged(nameof(IsSelected));
                    }
                }
            }

            public DateTime ValueAge
            {
                get { return valueAge; }
                private set
                {
                    if (valueAge != value)
                    {
                        valueAge = value;
                        OnPropertyChanged(nameof(ValueAge));
                    }
                }
            }

            public VariableInfo VariableInfo
            {
                get { return varInfo; }
                set
                {
                    if (varInfo != value)
                    {
                        varInfo = value;
                        OnPropertyChanged("VariableInfo");
                    }
                }
            }

            /// <summary>
            /// The setter converts the incoming value with the ToType entry for DataType before
            /// storing it, so the string "12" for DataType 2 is stored as UInt16 12. ValueAge is
            /// refreshed on every write, even when the value does not change. A null VariableInfo
            /// or DataType 0 throws, and a DataType beyond the table throws
            /// IndexOutOfRangeException.
            /// </summary>
            public object Value
            {
                get
                {
                    return value;
                }

                set
                {
                    if (VariableInfo != null && VariableInfo.DataType != 0)
                    {
                        ValueAge = DateTime.Now;
                        object valToSet = ToType[(int)VariableInfo.DataType](value);

                        if (this.value != valToSet)
                        {
                            this.value = valToSet;
                            OnPropertyChanged("Value");
                        }
                    }
                    else
                    {
                        throw new NullReferenceException("Variable Information is null, cannot set Value.");
                    }
                }
            }

            /// <summary>
            /// Stores 0 in the entry's type, for example 0f for DataType 9.
            /// </summary>
            public void InitializeValue()
            {
                if(VariableInfo != null && VariableInfo.DataType != 0)
                {
                    Value = 0;
                }
                else
                {
                    throw new NullReferenceException("Variable Information is null, cannot set Value.");
                }                
            }

            /// <summary>
            /// Takes the host-order bytes from GetBytes and reverses them when the host byte order
            /// differs from the one requested. A UInt32 1 requested big-endian on a little-endian
            /// host gives 00 00 00 01.
            /// </summary>
            public byte[] ToByteArray(bool isLittleEndian = true)
            {
                return FixEndianess(GetBytes(Value), isLittleEndian);
            }

            private byte[] GetBytes(object value)
            {
                if (value is bool)
                {
                    return BitConverter.GetBytes((bool)value);
                }

                if (value is byte)
                {
                    // Widens to short and takes the byte at the low-order position for this host,
                    // which gives back the original byte: 0x7F becomes the short 0x007F and yields
                    // 7F.
                    int endianess = BitConverter.IsLittleEndian ? 0 : 1;
                    return new byte[] { BitConverter.GetBytes((short)(byte)value)[endianess] };
                }

                if (value is sbyte)
                {
                    // Same for sbyte: -1 widens to the short 0xFFFF and yields FF.
                    int endianess = BitConverter.IsLittleEndian ? 0 : 1;
                    return new byte[] { BitConverter.GetBytes((short)(sbyte)value)[endianess] };
                }

                if (value is Int16)
                {
                    return BitConverter.GetBytes((Int16)value);
                }

                if (value is Int32)
                {
                    return BitConverter.GetBytes((Int32)value);
                }

                if (value is Int64)
                {
                    return BitConverter.GetBytes((Int64)value);
                }

                if (value is UInt16)
                {
                    return BitConverter.GetBytes((UInt16)value);
                }

                if (value is UInt32)
                {
                    return BitConverter.GetBytes((UInt32)value);
                }

                if (value is UInt64)
                {
                    return BitConverter.GetBytes((UInt64)value);
                }

                if (value is float)
                {
                    return BitConverter.GetBytes((float)value);
                }

                if (value is double)
                {
                    return BitConverter.GetBytes((double)value);
                }

                // Types with no branch here give null, and ToByteArray then
                // hands that null on to FixEndianess.
                return null;
            }

            private byte[] FixEndianess(byte[] bytes, bool isLittleEndian)
            {
                if (BitConverter.IsLittleEndian != isLittleEndian)
                {
                    bytes = bytes.Reverse().ToArray();
                }

                return bytes;
            }

            /// <summary>
            /// Reads the value at offset with the ToTypeFromArray entry for DataType, in host byte
            /// order, then passes it through the Value setter. Types whose entry is null, namely 0,
            /// 4, 8 and 10, throw NullReferenceException here.
            /// </summary>
            public void SetValue(byte[] bytes, int offset)
            {
                Value = ToTypeFromArray[(int)VariableInfo.DataType](bytes, offset);
            }

            private static object ToBoolean(object value)
            {
                if (value is string)
                {
                    if (!value.ToString().ToLower().Equals("true") || !value.ToString().ToLower().Equals("false"))
                    {
                        value = Convert.ToInt32(value);
                    }
                }

                return Convert.ToBoolean(value);
            }
            private static object ToByte(object value)
            {
                return Convert.ToByte(value);
            }
            private static object ToInt16(object value)
            {
                return Convert.ToInt16(value);
            }
            private static object ToInt32(object value)
            {
                return Convert.ToInt32(value);
            }
            private static object ToUInt16(object value)
            {
                return Convert.ToUInt16(value);
            }
            private static object ToUInt32(object value)
            {
                return Convert.ToUInt32(value);
            }
            private static object ToSingle(object value)
            {
                return Convert.ToSingle(value);
            }
            private static object ToDouble(object value)
            {
                return Convert.ToDouble(value);
            }
            private static object ToSByte(object value)
            {
                return Convert.ToSByte(value);
            }


            private static object ToBooleanFromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToBoolean(value, startIndex);
            }
            private static object ToByteFromArray(byte[] value, int startIndex)
            {
                return value[startIndex];
            }
            private static object ToInt16FromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToInt16(value, startIndex);
            }
            private static object ToInt32FromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToInt32(value, startIndex);
            }
            private static object ToUInt16FromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToUInt16(value, startIndex);
            }
            private static object ToUInt32FromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToUInt32(value, startIndex);
            }
            private static object ToSingleFromArray(byte[] value, int startIndex)
            {
                return BitConverter.ToSingle(value, startIndex);
            }
            private static object ToSByteFromArray(byte[] value, int startIndex)
            {
                return (sbyte)value[startIndex];
            }

            private delegate object ToTypeArrayConvertion(byte[] value, int startIndex);
            private delegate object ToTypeConvertion(object value);

            /// <summary>
            /// Converters indexed by DataType and used by the Value setter. The position in the
            /// array is the type code, so entries must not be reordered.
            /// </summary>
            private static VariableData.ToTypeConvertion[] ToType =
            {
                null,
                new ToTypeConvertion(ToByte), //Integral of 8 bit positive
                new ToTypeConvertion(ToUInt16), //Integral of 16 bit positive
                new ToTypeConvertion(ToUInt32), //Integral of 32 bit positive
                null,
                new ToTypeConvertion(ToSByte),      // 5 - Integral 8 bit negative
                new ToTypeConvertion(ToInt16),      // 6 - Integral 16 bit negative
                new ToTypeConvertion(ToInt32),      // 7 - Integral 32 bit negative
                null,
                new ToTypeConvertion(ToSingle),     // 9 - Float 32 bit
                new ToTypeConvertion(ToDouble),
                new ToTypeConvertion(ToByte),       // 11 - Freeze on/off variable
                new ToTypeConvertion(ToByte),       // 12 - Action variable
                new ToTypeConvertion(ToUInt16),     // 13 - Enumerated variable
                new ToTypeConvertion(ToByte),       // 14 - Boolean variable
            };

            /// <summary>
            /// Byte readers indexed by DataType and used by SetValue; each reads the fixed width of
            /// its type from the given offset. SetMachineVariable steps by VarSize, not by this
            /// width.
            /// </summary>
            private readonly VariableData.ToTypeArrayConvertion[] ToTypeFromArray =
            {
                null,               // 0
                new ToTypeArrayConvertion(ToByteFromArray), // 1 - Integral of 8 bit positive
                new ToTypeArrayConvertion(ToUInt16FromArray), // 2 - Integral of 16 bit positive
                new ToTypeArrayConvertion(ToUInt32FromArray), // 3 - Integral of 32 bit positive
                null,   // 4
                new ToTypeArrayConvertion(ToSByteFromArray),   // 5 - Integral 8 bit negative
                new ToTypeArrayConvertion(ToInt16FromArray),  // 6 - Integral 16 bit negative
                new ToTypeArrayConvertion(ToInt32FromArray),  // 7 - Integral 32 bit negative
                null, // 8
                new ToTypeArrayConvertion(ToSingleFromArray), // 9 - Float 32 bit
                null,   // 10
                new ToTypeArrayConvertion(ToByteFromArray),   // 11 - Freeze on/off variable
                new ToTypeArrayConvertion(ToByteFromArray),   // 12 - Action variable
                new ToTypeArrayConvertion(ToUInt16FromArray), // 13 - Enumerated variable
                new ToTypeArrayConvertion(ToByteFromArray),   // 14 - Boolean variable
            };
        }

        /// <summary>
        /// Treats two entries as equal when their VariableInfo.Index matches, ignoring offset and
        /// source, so Distinct keeps the first element of each index.
        /// </summary>
        private class VariableDataIndexComparer : IEqualityComparer<VariableData>
        {
            public bool Equals(VariableData x, VariableData y)
            {
                // Check whether the compared objects reference the same data.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                // Check whether any of the compared objects is null.
                if (x is null || y is null)
                {
                    return false;
                }

                return x.VariableInfo.Index == y.VariableInfo.Index;
            }

            /// <summary>
            /// Hashes by Index to stay consistent with Equals.
            /// </summary>
            public int GetHashCode(VariableData obj)
            {
                return (int)obj.VariableInfo.Index;
            }
        }

        #endregion
    }
}
