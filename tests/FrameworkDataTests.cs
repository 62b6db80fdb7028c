/*
 * Exercises xData directly against the test database with oUser rows. It covers criteria lookups,
 * where a comma list of member names is matched position by position to a comma list of values,
 * with optional ~ operators, a sort and a prefix search. It also covers the key returned by a
 * save, updates, batch writes and deletes, and the encryption class. Each test tags its surname
 * with part of a Guid, so its rows can be told apart from other rows in the shared tables.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    /// <summary>the criteria grammar, keys and writes of xData against the test database</summary>
    public class FrameworkDataTests
    {
        /// <summary>
        /// Saves one user with the prefix and flag every call in this file uses, and hands back the
        /// new key as text, ready to be a criteria value.
        /// </summary>
        private static string Save(string surname, string name, int userType, bool active)
        {
            oUser u = new oUser { surname = surname, name = name, userType = userType, isActive = active, email = name + "@x.example", dateCreated = DateTime.Now };
            return xData.SaveTyped("recId", typeof(oUser), u, "pal_", true).ToString();
        }

        [Fact]
        public void CriteriaMatchByPositionWithOperatorsBeginsAndOrder()
        {
            string s = "crit" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Save(s, "alpha", 1, true);
            Save(s, "beta", 5, true);
            Save(s, "gamma", 10, false);

            // Spaces around member names and the capital in IsActive are tolerated, and 1 matches
            // true. Gamma is inactive, so the two active rows come back sorted by name descending:
            // beta, then alpha.
            ArrayList active = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), " surname , IsActive", s + ",1", "name desc", "pal_", true);
            Assert.Equal(new[] { "beta", "alpha" }, active.Cast<oUser>().Select(u => u.name));

            // ~<> negates the match, so of alpha, beta and gamma only beta is excluded, leaving
            // two.
            Assert.Equal(2, xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "surname,name", s + ",~<>beta", "", "pal_", true).Count);
            // ~> is strictly greater: beta's userType 5 fails and only gamma's 10 passes.
            Assert.Equal(new[] { "gamma" }, xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "surname,userType", s + ",~>5", "", "pal_", true).Cast<oUser>().Select(u => u.name));

            // The first 10 characters are "crit" and six hex digits, a prefix of the surname. The
            // three rows come back sorted by name with alpha first, in a DataTable that keeps the
            // stored column names.
            DataTable begins = xData.GetTypedByCriteriaBeginsTable("recId", typeof(oUser), "surname", s.Substring(0, 10), "name", "pal_", true);
            Assert.Equal("alpha", begins.Rows[0]["name"]);
            Assert.True(begins.Columns.Contains("isActive"));

            Assert.True(xData.VerifyExists("recId", typeof(oUser), "surname,name", s + ",gamma", "", "pal_", true));
            Assert.False(xData.VerifyExists("recId", typeof(oUser), "surname,name", s + ",delta", "", "pal_", true));
            // The check is at least three, because the table also holds rows from other tests.
            Assert.True(xData.GetTypedCollection("recId", typeof(oUser), "", "pal_", true).Count >= 3);
        }

        [Fact]
        public void CriteriaTextThatIsNoNumberFindsNoRowOfANumericMember()
        {
            // Criteria text that cannot be a number, given for the numeric key, gives an empty
            // list and no exception.
            Assert.Empty(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", "DH01", "", "pal_", false));
        }

        [Fact]
        public void SaveReturnsTheKeyAndUpdateDeleteAndCollectionsWrite()
        {
            string s = "keys" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int id = int.Parse(Save(s, "one", 1, true));
            Assert.True(id > 0);

            oUser u = (oUser)xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", id.ToString(), "", "pal_", true)[0];
            // birthDate was never set, so it reads back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, u.birthDate);
            u.name = "two";
            Assert.True(xData.UpdateTyped("recId", id.ToString(), typeof(oUser), u, "pal_", true));
            Assert.Equal("two", ((oUser)xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", id.ToString(), "", "pal_", true)[0]).name);

            ArrayList batch = new ArrayList { new oUser { surname = s, name = "b1" }, new oUser { surname = s, name = "b2" } };
            Assert.True(xData.SaveTypedCollection("recId", typeof(oUser), batch, "pal_", true));
            ArrayList saved = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "surname", s, "recId", "pal_", true);
            Assert.Equal(3, saved.Count);
            foreach (oUser b in saved) b.isActive = true;
            Assert.True(xData.UpdateTypedCollection("recId", typeof(oUser), saved, "pal_", true));
            Assert.Equal(3, xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "surname,isActive", s + ",1", "", "pal_", true).Count);

            // Deleting by surname removes the first user and both batch users. Deleting the first
            // one again by key still returns true, although no row is left.
            Assert.True(xData.DeleteTyped("surname", s, typeof(oUser), "pal_", true));
            Assert.False(xData.VerifyExists("recId", typeof(oUser), "recId", id.ToString(), "", "pal_", true));
            Assert.True(xData.DeleteTyped("recId", id.ToString(), typeof(oUser), "pal_", true));
        }

        [Fact]
        public void EncryptionIsReversibleStableAndKeyed()
        {
            encryption enc = new encryption("<encryption-key>");
            string once = enc.encryptValue("p@ss, word");
            Assert.Equal(once, new encryption("<encryption-key>").encryptValue("p@ss, word"));
            // Asserts the output holds no comma, the separator of the criteria value lists above.
            Assert.DoesNotContain(",", once);
            Assert.Equal("p@ss, word", enc.decryptData(once));
            Assert.NotEqual(once, new encryption("<other-key>").encryptValue("p@ss, word"));
        }
    }
}
