using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Tests.VBoxSetup;
using Melmevo.VBox.Setup;
using Unit = VBoxUnit.Unit;

namespace Melmevo.Tests.SetupModules
{
    /// <summary>
    /// ModuleSetup and the device modules composed through MEF as the set-up program (124) composes
    /// them, beside the VBOX unit stand-in posing as one unit. Mono's SerialPort cannot open the stand-in's pseudo-terminal, so the
    /// harness speaks the protocol itself where ModuleSetup's port would: it reads the unit's
    /// settings memory as the EEPROM download does and hands it to ModuleSetup, and writes a
    /// module's settings back as the unit update does. ModuleSetup's choice of the module for the
    /// unit type and sub type (its RetrieveModule) is called as its connect path calls it; its
    /// Module setter is not, since it looks up the view through the WPF Application, which the
    /// tests do not have (nor do the modules with a GPS engine get made: the engine's busy flag is
    /// raised through the Application's dispatcher while the module is made).
    /// </summary>
    public sealed class ModuleSetupHarness : IDisposable
    {
        private static readonly Dictionary<string, AggregateCatalog> Catalogues = new Dictionary<string, AggregateCatalog>();

        private readonly StandInLine line;
        private readonly CompositionContainer container;

        /// <param name="folder">The folder whose modules are composed (the tests' folder by default).</param>
        public ModuleSetupHarness(byte unitType, char subType, int settingsSize, Action<byte[]> fillSettings = null, string folder = null)
        {
            var memory = new byte[Math.Max(Unit.DefaultMemorySize, settingsSize)];
            fillSettings?.Invoke(memory);
            Unit = new Unit(unitType, subType, 123456, memory);
            line = new StandInLine(Unit.PortName);

            // ModuleSetup is made through the constructor the composition calls, with the port it
            // imports, and exported to the modules, which import it by name. Its own part cannot be
            // read under Mono (its message box callbacks take MessageBoxResult, which the tests do
            // not stand in since the licence checks read it), so its import of the modules (a part
            // factory of each) is composed on a part that declares the same import, and handed to it.
            ModuleSetup = new ModuleSetup(new ComPort(Unit.PortName));
            container = new CompositionContainer(Catalogue(folder ?? Path.GetDirectoryName(typeof(ModuleSetupHarness).Assembly.Location)));
            container.ComposeExportedValue<ModuleSetup>("ModuleSetup", ModuleSetup);
            var imports = new ModuleImports();
            container.SatisfyImportsOnce(imports);
            typeof(ModuleSetup).GetProperty("ModulesDll", BindingFlags.Instance | BindingFlags.NonPublic)
                               .SetValue(ModuleSetup, imports.ModulesDll);
        }

        /// <summary>ModuleSetup's import of the modules, as it declares it.</summary>
        private sealed class ModuleImports
        {
            [ImportMany(AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
            public IEnumerable<ExportFactory<IMelmevoModule, IMelmevoModuleAttribute>> ModulesDll { get; set; }
        }

        /// <summary>A module's settings layout (its Model's EepromDefinition by default).</summary>
        public static Type Layout(Type module, string name = "Melmevo.VBox.Setup.Model+EepromDefinition") => module.Assembly.GetType(name, true);

        /// <summary>The byte offset of a field of a layout, nested fields named with dots.</summary>
        public static int Offset(Type layout, string path)
        {
            int offset = 0;
            foreach (string name in path.Split('.'))
            {
                offset += (int)Marshal.OffsetOf(layout, name);
                layout = layout.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FieldType;
            }

            return offset;
        }

        /// <summary>The VBOX unit stand-in.</summary>
        public Unit Unit { get; }

        public ModuleSetup ModuleSetup { get; }

        /// <summary>
        /// The catalogue of the device modules in the program's folder (124's output folder, or the
        /// tests' folder, where the build copies them too), made once. The program's own catalogue (124's
        /// SetupCatalogue of Melmevo.*.dll) cannot be read under Mono: the set-up core's assembly
        /// holds windows, and reading its parts fails. A module assembly whose parts need WPF
        /// types the tests do not stand in (the message box results) is left out.
        /// </summary>
        private static AggregateCatalog Catalogue(string folder)
        {
            lock (Catalogues)
            {
                if (!Catalogues.TryGetValue(folder, out AggregateCatalog catalogue))
                {
                    Catalogues[folder] = catalogue = new AggregateCatalog();
                    foreach (string file in Directory.GetFiles(folder, "Melmevo.VBox.Setup.*.dll"))
                    {
                        var assembly = new AssemblyCatalog(file);
                        try
                        {
                            if (assembly.Parts.Any())
                            {
                                catalogue.Catalogs.Add(assembly);
                            }
                        }
                        catch (Exception e) when (e is TypeLoadException || e is ReflectionTypeLoadException)
                        {
                        }
                    }
                }

                return catalogue;
            }
        }

        /// <summary>
        /// Identifies the unit and downloads its settings memory over the protocol, and hands both
        /// to ModuleSetup, as its connect path does.
        /// </summary>
        public void Identify()
        {
            byte[] identity = Send(StandardProtocol.VBoxRequest(VBoxSubCommand.GetSerialNumber), StandardProtocol.SerialNumberReplyLength);
            if (!StandardProtocol.IsAck(identity))
            {
                throw new InvalidOperationException("The unit did not identify itself.");
            }

            ModuleSetup.UnitInfo = new UnitInformation
            {
                UnitType = identity[2],
                SubType = (char)identity[3],
                SerialNumber = int.Parse(System.Text.Encoding.ASCII.GetString(identity, 4, 6)),
            };
            ModuleDefinition definition = Modules.List.First(m => m.UnitType == identity[2]);
            typeof(ModuleSetup).GetProperty(nameof(ModuleSetup.Data)).SetValue(ModuleSetup, ReadSettings(definition.GetSizeOfEeprom(identity[3])));
        }

        /// <summary>
        /// For a module with a GPS engine, which cannot be made under Mono: the unit identified and
        /// its settings read as <see cref="Connect"/> does, and the module's Model made from what
        /// ModuleSetup holds, as the module's CreateModel makes it; gives the Model's settings
        /// structure.
        /// </summary>
        public object ReadModel(Type module)
        {
            Identify();
            object model = Activator.CreateInstance(module.Assembly.GetType("Melmevo.VBox.Setup.Model", true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { ModuleSetup.Data }, null);
            return model.GetType().GetField("eeprom", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(model);
        }

        /// <summary>A field of a settings structure, nested fields named with dots.</summary>
        public static object Get(object structure, string path)
        {
            foreach (string name in path.Split('.'))
            {
                structure = structure.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(structure);
            }

            return structure;
        }

        /// <summary>Sets a field of a (boxed) settings structure, nested fields named with dots.</summary>
        public static void Set(object structure, string path, object value)
        {
            int dot = path.IndexOf('.');
            FieldInfo field = structure.GetType().GetField(dot < 0 ? path : path.Substring(0, dot), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (dot >= 0)
            {
                object inner = field.GetValue(structure);
                Set(inner, path.Substring(dot + 1), value);
                value = inner;
            }

            field.SetValue(structure, value);
        }

        /// <summary>
        /// Identifies the unit and downloads its settings memory over the protocol, hands both to
        /// ModuleSetup, and lets ModuleSetup make the module for the unit's type and sub type.
        /// </summary>
        public IMelmevoModule Connect()
        {
            Identify();
            short code = (short)(ModuleSetup.UnitInfo.UnitType.Value << 8 | (short)ModuleSetup.UnitInfo.SubType.Value);
            try
            {
                return (IMelmevoModule)typeof(ModuleSetup).GetMethod("RetrieveModule", BindingFlags.Instance | BindingFlags.NonPublic)
                                                          .Invoke(ModuleSetup, new object[] { code });
            }
            catch (TargetInvocationException e)
            {
                // the module's own failure, rather than the composition's wrapping of it
                Exception cause = e.InnerException;
                while (cause.InnerException != null || (cause as CompositionException)?.Errors.FirstOrDefault()?.Exception != null)
                {
                    cause = cause.InnerException ?? ((CompositionException)cause).Errors[0].Exception;
                }

                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(cause).Throw();
                throw;
            }
        }

        /// <summary>Reads the settings memory in the protocol's blocks.</summary>
        public byte[] ReadSettings(int size)
        {
            var settings = new List<byte>(size);
            while (settings.Count < size)
            {
                int count = Math.Min(StandardProtocol.MaximumBlockSize, size - settings.Count);
                // a block is asked again, up to three times, as ModuleSetup's download retries
                byte[] reply = Send(StandardProtocol.ReadRequest(settings.Count, count), count + 5);
                for (int retry = 0; retry < 3 && !StandardProtocol.IsAck(reply); retry++)
                {
                    Thread.Sleep(100);
                    reply = Send(StandardProtocol.ReadRequest(settings.Count, count), count + 5);
                }

                if (!StandardProtocol.IsAck(reply))
                {
                    throw new InvalidOperationException("Settings read failed at " + settings.Count);
                }

                settings.AddRange(reply.Skip(3).Take(count));
            }

            return settings.ToArray();
        }

        /// <summary>Unlocks the settings memory and writes the settings in the protocol's blocks.</summary>
        public void WriteSettings(IList<byte> settings)
        {
            // the unlock is tried again, up to three times, as a reply can come late on a busy machine
            bool unlocked = false;
            for (int attempt = 0; attempt < 4 && !unlocked; attempt++)
            {
                Thread.Sleep(attempt * 100);
                byte[] seed = Send(StandardProtocol.Request(StandardProtocol.GetSeed), 6);
                ushort key = seed.Length == 6 ? StandardProtocol.Key(seed[2], seed[3], false) : (ushort)0;
                unlocked = StandardProtocol.IsAck(seed) && StandardProtocol.IsAck(Send(StandardProtocol.Request(StandardProtocol.UnlockMemory, (byte)(key >> 8), (byte)key), 4));
            }

            if (!unlocked)
            {
                throw new InvalidOperationException("The unit did not unlock.");
            }

            for (int address = 0; address < settings.Count; address += StandardProtocol.MaximumBlockSize)
            {
                List<byte> block = settings.Skip(address).Take(StandardProtocol.MaximumBlockSize).ToList();
                if (!StandardProtocol.IsAck(Send(StandardProtocol.WriteRequest(address, block), 4)))
                {
                    throw new InvalidOperationException("Settings write failed at " + address);
                }
            }
        }

        private byte[] Send(byte[] request, int replyLength) => line.Send(request, replyLength);

        public void Dispose()
        {
            container.Dispose();
            Unit.Dispose();
            line.Dispose();
        }
    }
}
