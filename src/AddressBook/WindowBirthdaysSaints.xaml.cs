using System;
using System.Collections.Generic;
using System.Windows;
using PelbeTro.People;
using PelbeTro.Utilities.Helpers;

namespace AddressBook
{
    /// <summary>
    /// Lists the persons whose birthday or saint's day reminder is due: the reminder is set and the
    /// day falls today or within the next DaysAhead days. Sorted by date.
    /// </summary>
    public partial class WindowBirthdaysSaints : Window
    {
        private const int DaysAhead = 7;

        /// <summary>
        /// One row of the list: the coming date, what it is, and whose it is.
        /// </summary>
        public class Reminder
        {
            public DateTime Date { get; set; }
            public string Kind { get; set; }
            public OlePerson Person { get; set; }
        }

        public WindowBirthdaysSaints()
        {
            InitializeComponent();

            List<Reminder> reminders = new List<Reminder>();
            OleDbPeople oleDbPeople = new OleDbPeople();
            if (oleDbPeople.OpenDB())
            {
                // Every person is read, in name order, and filtered here.
                OlePerson olePerson = oleDbPeople.SelectFirstPersonAll(StringTableHelper.GetString(typeof(Person), "idDBName"), true);
                while (olePerson != null)
                {
                    if (olePerson.BirthdayReminder)
                        Add(reminders, olePerson.BirthdayDate, "Birthday", olePerson);
                    if (olePerson.SaintsReminder)
                        Add(reminders, olePerson.SaintsDate, "Saint's day", olePerson);
                    olePerson = oleDbPeople.SelectNextPerson();
                }
                oleDbPeople.CloseDB();
            }
            reminders.Sort((a, b) => a.Date.CompareTo(b.Date));
            listViewReminders.ItemsSource = reminders;
        }

        /// <summary>
        /// Adds the person when the yearly date comes within the days shown. A date never set
        /// (DateTime.MinValue) is skipped; 29 February falls on the 28th in other years.
        /// </summary>
        private static void Add(List<Reminder> reminders, DateTime date, string kind, OlePerson olePerson)
        {
            if (date == DateTime.MinValue)
                return;
            DateTime today = DateTime.Today;
            DateTime next = date.Date.AddYears(today.Year - date.Year);
            if (next < today)
                next = date.Date.AddYears(today.Year + 1 - date.Year);
            if ((next - today).TotalDays <= DaysAhead)
                reminders.Add(new Reminder { Date = next, Kind = kind, Person = olePerson });
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
