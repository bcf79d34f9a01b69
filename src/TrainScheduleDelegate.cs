/*
 * Declares a callback type that takes a UserSchedule and returns nothing.
 */
namespace TrainScheduler
{
    delegate void TrainScheduleDelegate(UserSchedule Schedule);
}
