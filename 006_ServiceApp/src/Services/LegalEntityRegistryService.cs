/*
 * Keeps a merged registry of legal-entity identifiers reported by modules and periodically builds
 * a payload from it. StartAsync registers OnIdentifiersReceived for ModuleLegalEntitiesEvent and
 * starts a timer. Each event replaces the reporting assembly's earlier identifiers through
 * ReplaceSource, and when anything changed a collection runs at once. Timer ticks and events both
 * reach CollectAndSend, which builds a LegalEntitiesPayload from a locked snapshot and logs its
 * size. _registry and _keysByAssembly are changed together, only under _gate.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models.LegalEntities;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Service.Sdk.Interface;
using Service.Sdk.Interface.EventBus;
using Service.Sdk.Models;
using Service.Sdk.Models.Events;
using Service.Sdk.Models.LegalEntity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceApp.Services
{
    /// <summary>
    /// Реестр идентификаторов связанных юр. лиц.
    /// Функциональные составляющие:
    /// 1. ВНУТРИ: EventBus — подписка на ModuleLegalEntitiesEvent;
    ///    единый сбор в снимок; таймер отправки с интервалом из конфига.
    /// 2. В КАРКАС: LegalEntitiesPayload { ServiceAppId, Identifiers }, ServiceAppId только из ServiceAppIdProvider.
    /// </summary>
    public class LegalEntityRegistryService : IHostedService
    {
        private readonly IModuleEventSubscriber _eventSubscriber;
        private readonly IAppConfigRepository _appConfigRepository;
        private readonly IServiceAppIdProvider _serviceAppIdProvider;
        private readonly ILoggerService _loggerService;

        private Timer? _timer;
        /// <summary>
        /// Потокобезопасный реестр: ключ Source+Identifier, значение — идентификатор.
        /// </summary>
        private readonly ConcurrentDictionary<(LegalEntitySource Source, string Identifier), LegalEntityIdentifier> _registry = new();
        /// <summary>
        /// Keys each assembly sent in its latest event. This is a plain Dictionary, so it is
        /// touched only inside lock (_gate). ReplaceSource uses it to know what to remove when that
        /// assembly reports again.
        /// </summary>
        private readonly Dictionary<string, HashSet<(LegalEntitySource Source, string Identifier)>> _keysByAssembly = new();
        private readonly object _gate = new();
        /// <summary>
        /// Single-slot semaphore taken with Wait(0), so a timer tick and an event-triggered
        /// collection never build payloads at the same time.
        /// </summary>
        private readonly SemaphoreSlim _collectLock = new(1, 1);

        public LegalEntityRegistryService(
            IModuleEventSubscriber eventSubscriber,
            IAppConfigRepository appConfigRepository,
            IServiceAppIdProvider serviceAppIdProvider,
            ILoggerService loggerService)
        {
            _eventSubscriber = eventSubscriber;
            _appConfigRepository = appConfigRepository;
            _serviceAppIdProvider = serviceAppIdProvider;
            _loggerService = loggerService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _eventSubscriber.SubscribeWithLast<ModuleLegalEntitiesEvent>((sender, @event) => OnIdentifiersReceived(sender, @event));

            // The configured interval is clamped to at least one minute, so 0 or -5 gives a
            // 1-minute period.
            var intervalMinutes = Math.Max(1, _appConfigRepository.Load().LegalEntitiesConfig.SendIntervalMinutes);
            var interval = TimeSpan.FromMinutes(intervalMinutes);

            _loggerService.Info($"Запуск LegalEntityRegistryService. Период отправки идентификаторов ЮЛ: {intervalMinutes} мин.");

            // A zero due time runs the first collection right after start. Ticks run on
            // thread-pool threads, concurrently with event handlers.
            _timer = new Timer(_ => CollectAndSend(), null, TimeSpan.Zero, interval);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _timer?.Dispose();
            _timer = null;
            return Task.CompletedTask;
        }

        private void OnIdentifiersReceived(object? sender, ModuleLegalEntitiesEvent @event)
        {
            try
            {
                // Events without an AssemblyId or an identifier list are ignored and leave the
                // registry as it is. An empty list is still processed and clears the assembly's
                // earlier keys.
                if (string.IsNullOrEmpty(@event?.AssemblyId) || @event.Identifiers == null)
                {
                    return;
                }

                // A collection runs only when ReplaceSource reports a difference. Exceptions from
                // either step are logged and swallowed here.
                if (ReplaceSource(@event.AssemblyId, @event.Identifiers))
                {
                    CollectAndSend();
                }
            }
            catch (Exception ex)
            {
                _loggerService.Error("Ошибка обработки события идентификаторов ЮЛ", ex);
            }
        }

        /// <summary>
        /// Заменяет все идентификаторы, ранее пришедшие от источника (по AssemblyId).
        /// </summary>
        private bool ReplaceSource(string assemblyId, IReadOnlyList<LegalEntityIdentifier> items)
        {
            var hasChanges = false;
            lock (_gate)
            {
                // All keys from this assembly's last report are removed first, so identifiers it
                // no longer reports disappear. If two assemblies report the same
                // Source+Identifier, the later report owns the entry, and the entry is removed
                // only when no other assembly still reports it.
                if (_keysByAssembly.TryGetValue(assemblyId, out var previousKeys) && previousKeys.Count > 0)
                {
                    foreach (var key in previousKeys)
                    {
                        // A key is dropped only if no other assembly's last report contains it.
                        // The check scans every assembly's set, so its cost grows with assemblies
                        // times keys.
                        if (!_keysByAssembly.Any(kv => kv.Key != assemblyId && kv.Value.Contains(key)))
                        {
                            _registry.TryRemove(key, out _);
                        }
                    }
                }

                var newKeys = new HashSet<(LegalEntitySource Source, string Identifier)>();

                foreach (var entity in items)
                {
                    // Null entries and blank identifiers are skipped and never become keys.
                    if (entity == null || string.IsNullOrWhiteSpace(entity.Identifier))
                    {
                        continue;
                    }

                    var key = (entity.Source, entity.Identifier);
                    // This assembly's own previous keys were removed above, so a key it sends
                    // again counts as new unless another assembly still holds it. A key held
                    // elsewhere counts as changed only when LegalEntityIdentifier's Equals finds
                    // the values differ.
                    if (_registry.TryGetValue(key, out var existing) && !Equals(existing, entity))
                    {
                        hasChanges = true;
                    }
                    if (!_registry.ContainsKey(key))
                    {
                        hasChanges = true;
                    }

                    // The last item for a key wins. newKeys is a set, so it keeps each key once.
                    _registry[key] = entity;
                    newKeys.Add(key);
                }

                // Comparing the old and new key sets catches pure removals. For example, an
                // assembly that sent A and B and now sends only A sets hasChanges.
                if (_keysByAssembly.TryGetValue(assemblyId, out var previousKeysAfter))
                {
                    if (!previousKeysAfter.SetEquals(newKeys))
                    {
                        hasChanges = true;
                    }
                }
                else if (newKeys.Count > 0)
                {
                    hasChanges = true;
                }

                _keysByAssembly[assemblyId] = newKeys;
            }

            return hasChanges;
        }

        /// <summary>
        /// Общий список идентификаторов.
        /// </summary>
        public IReadOnlyList<LegalEntityIdentifier> GetSnapshot()
        {
            lock (_gate)
            {
                // Copying under _gate yields a list that never reflects a half-finished
                // ReplaceSource.
                return _registry.Values.ToList();
            }
        }

        /// <summary>
        /// Пакет для Core Service.
        /// </summary>
        public LegalEntitiesPayload BuildPayload()
        {
            return new LegalEntitiesPayload
            {
                ServiceAppId = _serviceAppIdProvider.GetServiceAppId(),
                Identifiers = GetSnapshot(),
                CollectedAtUtc = DateTime.UtcNow
            };
        }

        private void CollectAndSend()
        {
            // If another collection holds the semaphore, this call returns at once. It is dropped,
            // not queued.
            if (!_collectLock.Wait(0))
            {
                return;
            }

            try
            {
                var payload = BuildPayload();
                _loggerService.Info($"LegalEntitiesPayload собран ({payload.Identifiers.Count} идентификаторов)");
            }
            catch (Exception ex)
            {
                _loggerService.Error("Ошибка сбора/отправки идентификаторов ЮЛ", ex);
            }
            finally
            {
                _collectLock.Release();
            }
        }

        private static readonly JsonSerializerSettings PayloadJsonSettings = new()
        {
            Converters = { new StringEnumConverter() }
        };
    }
}
