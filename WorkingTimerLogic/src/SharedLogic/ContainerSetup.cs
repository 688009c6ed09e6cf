/*
 * Builds the dependency-injection container. CreateContainer starts an empty service collection,
 * lets the subclass fill it through RegisterDependencies, then calls RegisterLogging, which does
 * nothing unless overridden, and builds the provider. RegisterCommonDependencies is a helper that
 * subclasses can call to add the shared registrations: configuration, managers, API gates, stores,
 * query handlers, event handlers, observables and Service Bus clients. Lifetimes decide sharing.
 * Transients are new on each resolution, singletons live with the root provider, and scoped
 * services are shared within a scope, including the one long-lived scope registered as a
 * singleton.
 */
using System;
using Microsoft.Azure.ServiceBus;
using Microsoft.Azure.ServiceBus.Management;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.Shared.EventHandlers;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.App.Factories;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Factories;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.Observables;
using WorkingTimer.SharedLogic.Services;
using WorkingTimer.SharedLogic.Stores;
using WorkingTimer.SharedLogic.Providers;
using LorneVex.Core.Mobile.Observables;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;
using Microsoft.Extensions.DependencyInjection.Extensions;
using WorkingTimer.SharedLogic.EventHandlers.Companies;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Observables;
using WorkingTimer.SharedLogic.EventHandlers;
using WorkingTimerApp.Core.Interfaces;
using System.Collections.Generic;
using WorkingTimer.SharedLogic.Implementations;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedLogic.QueryHandlers;
using WorkingTimerApp.Core.Queries;
using WorkingTimerApp.Core.ViewModels;

namespace WorkingTimer.SharedLogic
{
    /// <summary>
    /// Subclasses supply the registrations, and the base fixes the order of the build steps.
    /// </summary>
    public abstract class ContainerSetup
    {
        public IServiceProvider CreateContainer()
        {
            var container = new ServiceCollection();
            // Dependencies are registered before logging, so if an override of RegisterLogging
            // adds a type that is already registered, its registration wins for single resolution,
            // because the last registration of a service type is the one returned.
            RegisterDependencies(container);
            RegisterLogging(container);

            // Building freezes the registrations, so services added to the collection afterwards
            // are not seen by the returned provider.
            return container.BuildServiceProvider();
        }

        protected abstract void RegisterDependencies(IServiceCollection cb);

        protected virtual void RegisterLogging(IServiceCollection cb)
        {
        }

        protected void RegisterCommonDependencies(IServiceCollection cb, BaseConfig config)
        {
            // The given config object is returned for every resolution of BaseConfig. It is
            // registered under the declared type BaseConfig, so resolving its concrete subclass
            // type does not find it.
            cb.AddSingleton(_ => config);
            cb.AddTransient<IBus, Bus>();

            cb.AddTransient<DataManager>();
            // UnsyncedEventsManager is registered under the interface and as itself. Both
            // registrations are transient, so each resolution by either type creates a separate
            // instance with no shared state.
            cb.AddTransient<IUnsyncedEventsHandler, UnsyncedEventsManager>();
            cb.AddTransient<UnsyncedEventsManager>();
            cb.AddTransient<FinancesManager>();
            
            cb.AddTransient<NoteManager>();
            cb.AddTransient<ProfileManager>();
            cb.AddTransient<WhatsNewManager>();
            cb.AddTransient<WorkDayManager>();
            cb.AddTransient<WorkReportManager>();
            cb.AddTransient<SyncManager>();
            // Same pattern as UnsyncedEventsManager: the interface and concrete resolutions of
            // SyncManager never share an instance.
            cb.AddTransient<ISyncManager, SyncManager>();
            cb.AddTransient<PeriodInfoManager>();
            // CloudManager is created once by the root provider and reused for the container's
            // lifetime.
            cb.AddSingleton<CloudManager>();


            cb.AddTransient<DumpManager>();


            //services
            cb.AddSingleton<EventSyncService>();
            cb.AddSingleton<RealtimeEventSync>();
            cb.AddSingleton<RemoteDataLoadService>();

            // auth
            cb.AddSingleton<Identity>();
            // A factory fetches the constructor arguments with GetService, which returns null
            // instead of throwing for a type that has no registration, so IdentityService can
            // receive null collaborators. Because it is transient, each resolution builds a new
            // IdentityService, while the Identity it receives is the shared singleton.
            cb.AddTransient(f => new IdentityService(f.GetService<Identity>(), f.GetService<AuthApiGate>(), f.GetService<IFacebookConnection>(), f.GetService<IAnalytics>(), f.GetService<RefreshAccessTokenApiCall>(),f.GetService<IGoogleConnection>(),f.GetService<IConnectionValidator>()));

            //Api gates
            cb.AddScoped<AuthApiGate>();
            // The interface and concrete registrations are independent, so within one scope
            // IEventApiGate and EventApiGate resolve to two different instances.
            cb.AddScoped<IEventApiGate, EventApiGate>();
            cb.AddScoped<EventApiGate>();
            cb.AddScoped<MetaInfoApiGate>();
            cb.AddScoped<SubscriptionApiGate>();
            cb.AddScoped<ExportApiGate>();
            cb.AddScoped<ServiceApiGate>();
            cb.AddScoped<CqrsApiGate>();

            cb.AddScoped<ApiCallWrapper>();
            cb.AddScoped<RefreshAccessTokenApiCall>();

            //factories
            cb.AddTransient<RecordRowFactory>();
            cb.AddTransient<MonthModelFactory>();

            //stores
            cb.AddTransient<IProfileStore, ProfileStore>();
            cb.AddTransient<IWorkDaysStore, WorkDaysStore>();
            cb.AddTransient<INotesStore, NotesStore>();
            cb.AddTransient<IFinanceModelsStore, FinanceModelsStore>();
            cb.AddTransient<IProjectStore, ProjectStore>();
            cb.AddTransient<IWTEventStore, EventStore>();
            cb.AddTransient<EventStore>();
            cb.AddTransient<IPeriodInfoStore, PeriodInfoStore>();
            cb.AddTransient<IHolidayStore, HolidayStore>();
            cb.AddTransient<ICommandStore, CommandStore>();
            cb.AddTransient<ICompanyStore, CompanyStore>();
            cb.AddTransient<IEmployeesStore, EmployeesStore>();

            // Local queries and the scope CloudManager resolves its event handlers from.
            cb.AddTransient<IQueryBus, QueryBus>();
            // QueryBus looks handlers up by exactly this closed generic type, so a query only
            // reaches a handler when the caller asks for the matching result type. For example,
            // YearStatsQuery must be requested with Dictionary<int, PeriodModel> as the result.
            cb.AddTransient<IQueryHandler<YearStatsQuery, Dictionary<int, PeriodModel>>, YearStatsQueryHandler>();
            cb.AddTransient<IQueryHandler<DashboardQuery, DashboardViewModel>, DashboardQueryHandler>();
            cb.AddTransient<IInverseEventProvider, WTInverseEventProvider>();
            // The first resolution of IServiceScope creates one scope from the root provider and
            // keeps it. Scoped services resolved through it, such as the scoped stores and event
            // handlers here, therefore live as long as the container and are shared by every user
            // of that scope.
            cb.AddSingleton(sp => sp.CreateScope());
            cb.AddScoped<IAppNotificationStore, AppNotificationStore>();
            cb.AddScoped<IRequestStore, RequestStore>();
            cb.AddScoped<DataCacheStore>();


            //event handlers
            cb.AddScoped<ProfileCreatedHandler>();
            cb.AddScoped<ProfileDeletedHandler>();
            cb.AddScoped<ProfileModifiedHandler>();
            cb.AddScoped<WorkDayCreatedHandler>();
            cb.AddScoped<WorkDayModifiedHandler>();
            cb.AddScoped<WorkDayDeletedHandler>();
            cb.AddScoped<NoteCreatedHandler>();
            cb.AddScoped<NoteModifiedHandler>();
            cb.AddScoped<NoteDeletedHandler>();
            cb.AddScoped<FinanceModelModifiedHandler>();
            cb.AddScoped<SnapshotCreatedHandler>();
            cb.AddScoped<MonthInfoModifiedHandler>();
            cb.AddScoped<YearInfoModifiedHandler>();
            cb.AddScoped<DayInfoModifiedHandler>();
            cb.AddScoped<ProfileCalendarSettingsUpdatedHandler>();
            cb.AddScoped<CounterStateSetEventHandler>();
            cb.AddScoped<PeriodInfoModifiedHandler>();
            cb.AddScoped<ProjectCreatedHandler>();
            cb.AddScoped<ProjectModifiedHandler>();
            cb.AddScoped<ProjectDeletedHandler>();
            cb.AddScoped<ProjectArchivedHandler>();
            cb.AddScoped<AppNotificationCreatedHandler>();
            cb.AddScoped<ProfileCompanyModifiedHandler>();
            cb.AddScoped<CompanyEmployeeConfirmedHandler>();
            cb.AddScoped<FinanceModelCreatedHandler>();
            cb.AddScoped<CompanyCreatedHandler>();
            cb.AddScoped<CompanyModifiedHandler>();
            cb.AddScoped<CompanyDeletedHandler>();
            cb.AddScoped<CompanyEmployeeInvitedHandler>();
            cb.AddScoped<WorkRequestStateChangedHandler>();
            cb.AddScoped<CompanyEmployeeConfirmedHandler>();
            cb.AddScoped<CompanyEmployeeModifiedHandler>();
            cb.AddScoped<CompanyEmployeeRemovedHandler>();
            cb.AddScoped<WorkRequestCreatedHandler>();
            
            

            // Observables
            cb.AddSingleton<ObservableProvider>();
            // Registrations that call a parameterless new create the observable without
            // constructor injection, while the type-only registrations let the container supply
            // constructor arguments. Both kinds are created once and shared.
            cb.AddSingleton(_ => new EventSyncStartObservable());
            cb.AddSingleton(_ => new EventSyncDoneObservable());
            cb.AddSingleton(_ => new ProfileSyncObservable());
            cb.AddSingleton<WorkDaysSyncObservable>();
            cb.AddSingleton(_ => new FinanceModelSyncObservable());
            cb.AddSingleton(_ => new NotesSyncObservable());
            cb.AddSingleton(_ => new AccountUnauthorizedObservable());
            cb.AddSingleton(_ => new RemoveAdsObservable());
            cb.AddSingleton(_ => new OnBackupObservable());
            cb.AddSingleton<OnHolidaysLoadedObservable>();
            cb.AddSingleton(_ => new OvertimeTransferChangeObservable());
            cb.AddSingleton<CountingStateChangedObservable>();
            cb.AddSingleton<WorkDaysChangedObservable>();
            cb.AddSingleton<OnDataRestoreObservable>();
            cb.AddSingleton<ShowScreenObservable>();
            cb.AddSingleton<OnRealtimeEventObservable>();
            cb.AddSingleton(_ => new ProfileChangedObservable());
            cb.AddSingleton(_ => new ProfilesLoadedObservable());
            cb.AddSingleton(_ => new SubscriptionObservable());
            cb.AddSingleton<ItemPurchasedObservable>();
            cb.AddSingleton<NetworkConnectionObservable>();
            cb.AddSingleton<AppNotificationObservable>();
            cb.AddSingleton<NewUnsyncedEventsObservable>();
            cb.AddTransient<SnapshotCreatedHandler>();

            // The queue client is built on first resolution from the captured config's Service Bus
            // URI and queue name, then reused. Any error from its constructor therefore surfaces
            // at that first resolution, not when the container is built.
            cb.AddSingleton<IQueueClient>(_ => new QueueClient(config.ServiceBusUri, config.ServiceBusQeue));
            cb.AddSingleton(_ => new ManagementClient(config.ServiceBusUri));

            // One RealtimeEventSender is created and shared by every consumer of ISendEvent.
            cb.AddSingleton<ISendEvent,RealtimeEventSender>();

            cb.AddScoped<CounterCommonService>();
        }
    }
}
