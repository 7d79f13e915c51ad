// Maker framework replacement: the schedules of the plug-ins' entities and their checker.
using System;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using Nop.Core;
using ObneRia.Nop.Framework.Domain.Enums;
using ObneRia.Nop.Scheduling.Domain;

namespace ObneRia.Nop.Scheduling.Domain
{
    /// <summary>
    /// The UTC window in which the entity shows; an empty end is open.
    /// </summary>
    public class Schedule : BaseEntity
    {
        public EntityType EntityType { get; set; }

        public int EntityId { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }
    }
}

namespace ObneRia.Nop.Scheduling.Services
{
    public interface ISchedulingService
    {
        Schedule GetScheduleByEntityTypeAndEntityId(EntityType entityType, int entityId);
    }

    public interface ISchedulingInstallerService
    {
        void InstallSchedulingForEntity(EntityType entityType);

        void UnInstallSchedulingForEntity(EntityType entityType);
    }

    public class SchedulingService : ISchedulingService, ISchedulingInstallerService
    {
        private readonly DataConnection _dataConnection;

        public SchedulingService(DataConnection dataConnection)
        {
            this._dataConnection = dataConnection;
        }

        public Schedule GetScheduleByEntityTypeAndEntityId(EntityType entityType, int entityId)
        {
            return this._dataConnection.GetTable<Schedule>().FirstOrDefault(s => s.EntityType == entityType && s.EntityId == entityId);
        }

        public void InstallSchedulingForEntity(EntityType entityType)
        {
            this._dataConnection.CreateTable<Schedule>(tableOptions: TableOptions.CreateIfNotExists);
        }

        public void UnInstallSchedulingForEntity(EntityType entityType)
        {
            this._dataConnection.GetTable<Schedule>().Where(s => s.EntityType == entityType).Delete();
        }
    }
}

namespace ObneRia.Nop.Scheduling.Helpers
{
    public interface ISchedulingChecker
    {
        bool Check(Schedule schedule);
    }

    public class SchedulingChecker : ISchedulingChecker
    {
        /// <summary>
        /// Whether now lies inside the schedule's window.
        /// </summary>
        public bool Check(Schedule schedule)
        {
            var now = DateTime.UtcNow;
            return (schedule.FromDate == null || schedule.FromDate <= now) && (schedule.ToDate == null || schedule.ToDate >= now);
        }
    }
}
