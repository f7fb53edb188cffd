// Replacement for the MIME library aspNetMime (address types), which can't be had: the sender
// and recipient addresses of a message parsed by MimeKit.
using System;
using System.Collections.ObjectModel;

namespace aspNetMime
{
	/// <summary>
	/// One mailbox: display name and e-mail address.
	/// </summary>
	[CLSCompliant(true)]
	public class Address
	{
		private string name;
		private string emailAddress;

		internal Address(MimeKit.MailboxAddress mailbox)
		{
			this.name = string.IsNullOrEmpty(mailbox.Name) ? null : mailbox.Name;
			this.emailAddress = mailbox.Address;
		}

		/// <summary>
		/// The display name; null when the address has none.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		public string EmailAddress
		{
			get
			{
				return emailAddress;
			}
		}

		/// <summary>
		/// "Name &lt;address&gt;", or the address alone when there is no name.
		/// </summary>
		public override string ToString()
		{
			return (name == null) ? emailAddress : name + " <" + emailAddress + ">";
		}
	}

	/// <summary>
	/// The mailboxes of an address header.
	/// </summary>
	[CLSCompliant(true)]
	public class AddressList : Collection<Address>
	{
		internal static AddressList From(MimeKit.InternetAddressList addresses)
		{
			if (addresses.Count == 0)
			{
				return null;
			}
			AddressList list = new AddressList();
			foreach (MimeKit.MailboxAddress mailbox in addresses.Mailboxes)
			{
				list.Add(new Address(mailbox));
			}
			return list;
		}

		/// <summary>
		/// The mailboxes, separated by ", ".
		/// </summary>
		public override string ToString()
		{
			string[] items = new string[this.Count];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = this[i].ToString();
			}
			return string.Join(", ", items);
		}
	}
}
