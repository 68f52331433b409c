using System;
using System.Collections.Generic;
using System.Globalization;
using libmpv;

namespace BelreRen.Scheduling
{
    public enum ScheduledAction
    {
        None = 0,
        StartRecording,
        StopRecording
    }

    public class ScheduleEntry
    {
        public Guid OperaionId { get; set; }
        public ScheduledAction Action { get; set; }
        public DateTime ActionTime { get; set; }

        public string ReAt { get; set; }
        public string StopAt { get; set; }

        public override string ToString()
        {
            switch (Action)
            {
                case ScheduledAction.StartRecording: return "Rec at " + ReAt;
                case ScheduledAction.StopRecording: return "Stop at " + StopAt;
                default: return "Error";
            }
        }
    }

    public static class SchedulerService
    {
        static readonly List<ScheduleEntry> Schedules = new List<ScheduleEntry>();


        public static void ClearSchedules()
        {
            Schedules.Clear();
        }

        public static void ScheduleRecording(DateTime startRecording, DateTime? endRecording)
        {
            var id = Guid.NewGuid();
            Schedules.Add(new ScheduleEntry { OperaionId = id, Action = ScheduledAction.StartRecording, ActionTime = startRecording, ReAt = startRecording.ToString(CultureInfo.InvariantCulture) });
            if (endRecording.HasValue)
            {
                Schedules.Add(new ScheduleEntry { OperaionId = id, Action = ScheduledAction.StopRecording, ActionTime = endRecording.Value, StopAt = endRecording.Value.ToString(CultureInfo.InvariantCulture) });
            }
        }

        public static int RemoveOperation(Guid operationId)
        {
            return Schedules.RemoveAll(x => x.OperaionId == operationId);
        }

        public static int RemoveAction(ScheduledAction scheduledAction)
        {
            return Schedules.RemoveAll(x => x.Action == scheduledAction);
        }

        public static List<ScheduleEntry> GetAllSchedules()
        {
            var count = Schedules.Count;
            if (count > 0)
            {
                var result = new List<ScheduleEntry>(count);
                result.AddRange(Schedules);
                result.Sort((x, y) => x.ActionTime.CompareTo(y.ActionTime));
                return result;
            }

            return null;
        }

        public static bool HasScheduledTasks()
        {
            return Schedules.Count > 0;
        }

        public static ScheduledAction CheckSchedules()
        {
            var find = GetNextEntry();
            if (find != null)
            {
                if (find.ActionTime <= DateTime.Now)
                {
                    Schedules.Remove(find);
                    return find.Action;
                }
            }

            return ScheduledAction.None;
        }

        public static ScheduleEntry GetNextEntry()
        {
            var count = Schedules.Count;
            if (count > 0)
            {
                if (count > 1)
                    Schedules.Sort((x, y) => x.ActionTime.CompareTo(y.ActionTime));

                return Schedules[0];
            }

            return null;
        }
    }
}
