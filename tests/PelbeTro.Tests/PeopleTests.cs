/*
 * Checks that OleReader steps through the rows of an IDataReader and that OlePerson.LoadData maps
 * the current row into its properties. An in-memory DataTable supplies the rows through
 * CreateDataReader. NextRow is called until it returns false, and a new OlePerson loads each row.
 * Further cases cover a row of DBNull values, an empty table, a null reader, and a column of the
 * wrong type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PelbeTro.Databases;
using PelbeTro.People;
using Xunit;

namespace PelbeTro.Tests
{
    public class PeopleTests
    {
        /// <summary>
        /// Builds an empty five-column table whose names and types are the ones the assertions
        /// below expect OlePerson to map; each test adds its own rows.
        /// </summary>
        private static DataTable Table()
        {
            var table = new DataTable();
            table.Columns.Add("ref", typeof(int));
            table.Columns.Add("NOM", typeof(string));
            table.Columns.Add("prenom", typeof(string));
            table.Columns.Add("datenaissance", typeof(DateTime));
            table.Columns.Add("conjoint", typeof(string));
            return table;
        }

        [Fact]
        public void PersonsAreReadRowByRowFromTheReader()
        {
            var table = Table();
            table.Rows.Add(1, "Martin", "Anne", new DateTime(1970, 5, 2), "Paul");
            // This row has only a reference, and its DBNull columns are expected to leave
            // BirthdayDate at default(DateTime) rather than throw.
            table.Rows.Add(2, "Durand", DBNull.Value, DBNull.Value, DBNull.Value);

            var people = new List<OlePerson>();
            using (var reader = new OleReader(table.CreateDataReader()))
            {
                while (reader.NextRow())
                {
                    var person = new OlePerson();
                    person.LoadData(reader);
                    people.Add(person);
                }
            }

            Assert.Equal(2, people.Count);
            // FillFields with the key idName is expected to return the NOM column value.
            Assert.Equal("Martin", people[0].FillFields("idName"));
            Assert.Equal("Paul", people[0].PartnerFirstname);
            Assert.Equal(new DateTime(1970, 5, 2), people[0].BirthdayDate);
            Assert.Equal(2, people[1].Ref);
            Assert.Equal(default(DateTime), people[1].BirthdayDate);
        }

        [Fact]
        public void AnEmptyResultGivesNoRow()
        {
            using (var reader = new OleReader(Table().CreateDataReader()))
                Assert.False(reader.NextRow());
            // A null reader is expected to report no row instead of throwing.
            Assert.False(new OleReader(null).NextRow());
        }

        [Fact]
        public void AColumnThatCannotBeReadIsReportedToTheCaller()
        {
            var table = new DataTable();
            // Here ref is a string column holding "x", and the InvalidCastException from reading
            // it is expected to reach the caller of LoadData.
            table.Columns.Add("ref", typeof(string));
            table.Rows.Add("x");
            using (var reader = new OleReader(table.CreateDataReader()))
            {
                Assert.True(reader.NextRow());
                Assert.Throws<InvalidCastException>(() => new OlePerson().LoadData(reader));
            }
        }
    }
}
