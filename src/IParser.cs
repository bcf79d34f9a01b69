namespace TrainScheduler
{
    /// <summary>
    /// Both parsers return false and leave Trains unchanged on any failure or an empty result.
    /// </summary>
    interface IParser
    {
        /// <summary>
        /// Получает с сервера последнее доступное расписание
        /// </summary>
        /// <param name="Shedule">Расписание с заполненными станциями отправления и прибытия; в него записывается список поездов</param>
        /// <returns>true, если расписание получено</returns>
        bool UpdateFromServer(ref UserSchedule Shedule);

        /// <summary>
        /// Получает с сервера актуальное на текущий день расписание
        /// </summary>
        /// <param name="Shedule">Расписание с заполненными станциями отправления и прибытия; в него записывается список поездов</param>
        /// <returns>true, если расписание получено</returns>
        bool GetTodayShedule(ref UserSchedule Shedule);
    }
}
