/*
 * Shifts each character of the input down by a fixed amount and returns the interned result, so
 * equal outputs share one string instance.
 */
using System.Security;

namespace aspNetMimeInternal {
    internal static class StringDecoder {

        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
        internal static string Decode( string b ) {

            char[] tt = b.ToCharArray();
            char[] tempt = tt;

            int i = tt.Length;

            while ( i-- > 0 ) {
                // tempt is the same array as tt, so each character is shifted in place.
                tt[ i ] = (char)( tempt[ i ] - 5225 );
            }

            return string.Intern( new string( tt ) );
        }

    }
}
