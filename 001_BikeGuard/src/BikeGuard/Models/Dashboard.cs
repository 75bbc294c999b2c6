/*
 * Collects the home page statistics once, in the constructor, by calling the static Bikes.Bikes
 * queries. Each Dashboard instance therefore hits the database when built and then exposes
 * read-only results.
 */
using System;
using System.Collections.Generic;

namespace BikeGuard.Models
{
    /// <summary>
    /// Statistiky registru na uvodni strance
    /// </summary>
    public class Dashboard
    {
        public Dictionary<string, int> Statistika { get; private set; }
        public Dictionary<string, int> StatistikaByKind { get; private set; }
        public List<object[]> StatistikaRegistrace { get; private set; }
        public decimal PriceAll { get; private set; }
        public Bikes.Bikes.Bike LastAdd { get; private set; }

        public Dashboard()
        {
            var today = DateTime.Now.Date;
            Statistika = Bikes.Bikes.GetStatistika();
            StatistikaByKind = Bikes.Bikes.GetStatistikaByKind();
            // The start is the first day of the month eleven months back; for example, any day in
            // June gives July 1 of the previous year, covering twelve months including the current
            // one.
            StatistikaRegistrace = Bikes.Bikes.GetStatistikaRegistrace(new DateTime(today.Year, today.Month, 1).AddMonths(-11));
            PriceAll = Bikes.Bikes.GetPriceAll();
            LastAdd = Bikes.Bikes.GetLastAdd();
        }
    }
}
