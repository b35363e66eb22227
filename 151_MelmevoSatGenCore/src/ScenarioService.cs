/*
 * Loads and saves the edited scenario as JSON with Newtonsoft.Json. Type names are written on
 * every object so derived types come back as themselves, and on load a binder limits which types a
 * file may name. Open and save both log any exception, raise a failure event with the path and the
 * exception, and return false. On success they set the scenario's FilePath and call AcceptChanges.
 * The scenario itself lives in the shared SimulationModel, reached through the EditedScenario
 * property, so loading a file swaps the model's scenario.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.SatGen.Core
{
    public partial class ScenarioService : BaseService
    {
        private readonly SimulationModel simulationModel;
        private readonly IApplicationService applicationService;

        public ScenarioService(SimulationModel simulationModel, IApplicationService applicationService)
        {
            this.simulationModel = simulationModel;
            this.applicationService = applicationService;
            // A new scenario is created first. A startup path from the application is only
            // recorded on it, and the file is not read here.
            NewScenario();

            var filePath = applicationService.GetFilePathToOpenAtStartup();
            if (!string.IsNullOrEmpty(filePath))
            {
                EditedScenario.FilePath = filePath;
            }
        }

        public event EventHandler<EventArgs<(string filePath, Exception exception)>>? OpenScenarioFailed;

        public event EventHandler<EventArgs<(string filePath, Exception exception)>>? SaveScenarioFailed;

        private Scenario EditedScenario
        {
            // The ! assumes the model already holds a scenario.
            get => simulationModel.EditedScenario!;
            set => simulationModel.EditedScenario = value;
        }

        public bool OpenScenario(string scenarioFilePath)
        {
            simulationModel.IsBusy = true;
            Scenario? scenario = null;
            try
            {
                // Reading and parsing share one try block, so I/O errors, malformed JSON and types
                // rejected by the binder all reach OpenScenarioFailed.
                scenario = DeserializeString(File.ReadAllText(scenarioFilePath));
            }
            catch (Exception ex)
            {
                RLLogger.GetLogger().LogException(ex, false);
                OpenScenarioFailed?.Invoke(this, new EventArgs<(string filePath, Exception exception)>((scenarioFilePath, ex)));
                simulationModel.IsBusy = false;
                return false;
            }

            // A null result, such as a JSON document that is just null, returns false without
            // raising OpenScenarioFailed.
            if (scenario is null)
            {
                return false;
            }

            scenario.FilePath = scenarioFilePath;
            EditedScenario = scenario;
            EditedScenario.AcceptChanges();
            return true;
        }

        public bool SaveScenario(string scenarioFilePath)
        {
            // Pending almanac edits are applied before serializing so that they are written to the
            // file.
            ViewModelLocator.Get<AlmanacService>().ApplyPendingChanges();

            try
            {
                var jsonString = SerializeToString(EditedScenario);
                File.WriteAllText(scenarioFilePath, jsonString);
            }
            catch (Exception ex)
            {
                RLLogger.GetLogger().LogException(ex, false);
                SaveScenarioFailed?.Invoke(this, new EventArgs<(string filePath, Exception exception)>((scenarioFilePath, ex)));
                return false;
            }

            // FilePath changes only after a successful write, so a failed save leaves the old path
            // in place.
            EditedScenario.FilePath = scenarioFilePath;
            EditedScenario.AcceptChanges();
            return true;
        }

        internal static string SerializeToString(Scenario scenario)
        {
            // TypeNameHandling.Objects writes a $type for every object, which lets polymorphic
            // members round-trip.
            var serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.Objects
            };
            var sb = new StringBuilder();
            // Disposing the writer flushes it into sb before sb.ToString is called.
            using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb)))
            {
                serializer.Serialize(writer, scenario);
            }

            return sb.ToString();
        }

        internal static Scenario? DeserializeString(string json)
        {
            using (var reader = new StringReader(json))
            {
                var serializer = new JsonSerializer
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    SerializationBinder = new ScenarioSerializationBinder()
                };

                var scenario = serializer.Deserialize(reader, typeof(Scenario));
                // The as cast yields null when the root does not bind to a Scenario.
                return scenario as Scenario;
            }
        }

        /// <summary>
        /// Makes a deep copy through JSON, so the copy passes the same binder checks as a loaded
        /// file.
        /// </summary>
        internal static Scenario? SerializeAndDeserialize(Scenario scenario)
        {
            return DeserializeString(SerializeToString(scenario));
        }

        /// <summary>
        /// Restricts the types a scenario file may name to Melmevo types, collections and basic
        /// System values.
        /// </summary>
        private sealed class ScenarioSerializationBinder : ISerializationBinder
        {
            /// <summary>
            /// Type resolution itself is delegated to the default binder; this class only filters
            /// the result.
            /// </summary>
            private readonly DefaultSerializationBinder defaultBinder = new DefaultSerializationBinder();

            public Type BindToType(string? assemblyName, string typeName)
            {
                var type = defaultBinder.BindToType(assemblyName, typeName);
                if (!IsAllowedType(type))
                {
                    // The type is resolved first and then checked. A rejected type throws a
                    // JsonSerializationException, which OpenScenario catches.
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed in a scenario file.");
                }

                return type;
            }

            public void BindToName(Type serializedType, out string? assemblyName, out string? typeName)
            {
                // Writing is not filtered; names come straight from the default binder.
                defaultBinder.BindToName(serializedType, out assemblyName, out typeName);
            }

            private static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                {
                    // Arrays are judged by their element type. For example, int[] checks Int32, a
                    // System value type, so it is allowed.
                    return IsAllowedType(type.GetElementType()!);
                }

                // Every generic argument must pass too. Dictionary<string, double> passes its
                // arguments, and its namespace starts with System.Collections. List<object> fails
                // because Object is neither a value type nor string.
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowedType))
                {
                    return false;
                }

                // A type without a namespace becomes an empty string and fails every test below.
                var typeNamespace = type.Namespace ?? string.Empty;
                // These are ordinal prefix matches on the namespace text.
                return typeNamespace.StartsWith("Melmevo", StringComparison.Ordinal)
                    || typeNamespace.StartsWith("System.Collections", StringComparison.Ordinal)
                    || (typeNamespace == "System" && (type.IsValueType || type == typeof(string)));
            }
        }
    }
}
