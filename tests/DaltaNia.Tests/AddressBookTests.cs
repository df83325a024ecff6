/*
 * Runs one address-book entry through its whole life: it builds a fresh city and two contragents
 * with the helpers of ContragentTests and PlacesTests, adds an entry from the sender to the
 * receiver, reads it back by sender, updates it with receiver and place cleared, and deletes it.
 */
using System.Linq;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>A sender's address book through AddressBookModel.</summary>
    public class AddressBookTests
    {
        [Fact]
        public void AddEditDeleteAndListBySender()
        {
            var place = ContragentTests.NewCity();
            string senderName = PlacesTests.Unique("Отправитель");
            int sender = ContragentTests.NewContragent(senderName);
            int reciver = ContragentTests.NewContragent(PlacesTests.Unique("Получатель"));
            AddressBookModel.Add(sender, reciver, place.City, RegionsBindingScope.City, "Иванов", "ул. Ленина, 1", "", "123", "", "Иванову", AddressBookScope.Reciver);
            // Single also checks that the new sender has exactly one entry; SenderName, ToName and
            // FullToName are read back from the contragent and city rows, not passed to Add.
            AddressBook entry = AddressBookModel.GetBySenderID(sender).Single();
            Assert.Equal(senderName, entry.SenderName);
            Assert.Equal(RegionsBindingScope.City, entry.PlaceToScope);
            Assert.Equal(CityManager.GetById(place.City, false).Name, entry.ToName);
            Assert.EndsWith(entry.ToName, entry.FullToName);
            Assert.Equal(AddressBookScope.Reciver, entry.Scope);
            Assert.Equal(string.Empty, entry.ContactEMail);

            // Passing null for receiver, place and place scope clears them, so ReciverID and
            // PlaceToScope read back as null.
            AddressBookModel.Upd(entry.ID, sender, null, null, null, "Петров", "ул. Мира, 2", "p@x.ru", "", "", "", AddressBookScope.Sender);
            entry = AddressBookModel.GetByID(entry.ID);
            Assert.Equal("Петров", entry.ContactName);
            Assert.Null(entry.ReciverID);
            Assert.Null(entry.PlaceToScope);
            Assert.Equal(AddressBookScope.Sender, entry.Scope);

            AddressBookModel.Del(entry.ID);
            // After Del, GetByID gives null rather than throwing, and the sender's list is empty.
            Assert.Null(AddressBookModel.GetByID(entry.ID));
            Assert.Empty(AddressBookModel.GetBySenderID(sender));
        }
    }
}
