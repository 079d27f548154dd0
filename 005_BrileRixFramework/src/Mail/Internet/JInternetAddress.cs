/*
 * Address type whose Parse splits a string on semicolons, commas and spaces, making one
 * JInternetAddress per piece.
 */
using System;
using System.Collections;

namespace BrileRix.Framework.Mail.Internet
{
	public class JInternetAddress : JAddress
	{
		protected JInternetAddress() : base() {
		}

        public JInternetAddress (string addr) : base(addr) {
		}

        public static JInternetAddress[] Parse(string s, bool strict) {
            string[] ads;
            char[] delim = {';', ',', ' '};
            ArrayList addresses = new ArrayList();
            if (s != null) {
                // Adjacent delimiters yield empty pieces, which are kept: "a@x, b@y" gives three
                // addresses, the middle one empty. Null input gives an empty array.
                ads = s.Split(delim);
                for (int i = 0; i < ads.Length; i++) {
                    addresses.Add(new JInternetAddress(ads[i]));
                }
            }

            return (JInternetAddress[])addresses.ToArray(new JInternetAddress().GetType());
        }
	}
}
