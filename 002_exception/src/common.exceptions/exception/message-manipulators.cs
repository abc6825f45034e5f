/*
 * Builds decorated strings out of two or three parts, and wraps that logic in objects whose
 * exec(String) method matches the shape of exception_message_manipulator. Style flags add a space,
 * parentheses, quotes and a trailing " - " around the second part. append_string places the
 * incoming message first and its stored strings after it. prepend_string places its stored strings
 * first and the message last.
 */
using System;


namespace daltedor.common.dotnetex.exceptions.message_manipulators
{
    public class common_padding_techniques
    {
        public common_padding_techniques() { }

        [Flags]
        public enum style_flags : short
        {
            none = 0x0,
            space_pad = 0x1,
            quote_second = 0x2,
            dash_after_second = 0x4,
            parenthesize_second = 0x8
        }

        /// <summary>
        /// All decoration goes between and after the two parts. For example,
        /// space_pad|parenthesize_second|quote_second with "a" and "b" gives a ("b").
        /// </summary>
        public static String exec(
                common_padding_techniques.style_flags style, 
                String str1, 
                String str2 )
        {
            String left = String.Empty;
            String middle = String.Empty;
            String right = String.Empty;

            // The space is added only when both parts are non-empty, so a missing part leaves no
            // stray leading space.
            if( (style & style_flags.space_pad ) != 0          && 
                !String.IsNullOrEmpty(str1)  &&
                !String.IsNullOrEmpty(str2) )
                    middle += ' ';

            // Parentheses are added before quotes, so quotes always end up inside the parentheses.
            if( ( style & style_flags.parenthesize_second ) != 0 )
            {
                middle = middle + '(';
                right = ')' + right;
            }

            if( (style & style_flags.quote_second ) != 0 )
            {
                middle = middle + '"';
                right = '"' + right;
            }

            if( ( style & style_flags.dash_after_second ) != 0 )
            {
                // right never holds a space here, so the dash is always appended after the closing
                // marks, e.g. a (b) - .
                right = replace_or_append_space_with( right, " - " );
            }

            return left + str1 + middle + str2 + right;
        }

        public static String exec(
                        common_padding_techniques.style_flags style,
                        String str1,
                        String str2,
                        String str3 )
        {
            String left = String.Empty;
            String mid1 = String.Empty;
            String mid2 = String.Empty;
            String right = String.Empty;

            // The same rules as the two-part form, but the decorations for the second part are
            // split between mid1 and mid2, and the third part follows mid2.
            if ((style & style_flags.space_pad ) != 0 )
            {
                if( !String.IsNullOrEmpty( str1 ) && !String.IsNullOrEmpty( str2 ) )
                    mid1 += ' ';
                
                if( !String.IsNullOrEmpty( str2 ) && !String.IsNullOrEmpty( str3 ) )
                    mid2 += ' ';
            }

            if( ( style & style_flags.parenthesize_second ) != 0 )
            {
                mid1 = mid1 + '(';
                mid2 = ')' + mid2;
            }

            if ((style & style_flags.quote_second ) != 0 )
            {
                mid1 = mid1 + '"';
                mid2 = '"' + mid2;
            }

            // If mid2 already ends in the padding space, that space is replaced rather than
            // doubled. With space_pad|parenthesize_second, mid2 ") " becomes ") - ", giving x (y)
            // - z.
            if ((style & style_flags.dash_after_second ) != 0 )
            {
                mid2 = replace_or_append_space_with( mid2, " - " );
            }

            return left + str1 + mid1 + str2 + mid2 + str3 + right;
        }

        /// <summary>
        /// Replaces only the last space; with no space present, the replacement is appended.
        /// </summary>
        private static String replace_or_append_space_with(
            String str, String replacement)
        {
            Int32 index = str.LastIndexOf(' ');
            return index < 0 ? str + replacement :
                str.Substring(0, index) + replacement + str.Substring(index + 1);
        }
    }

    public class append_string
    {
        private String string_1_;
        private String string_2_;
        private common_padding_techniques.style_flags padding_;
        private Boolean pad_initializers_;

        public append_string(String s, common_padding_techniques.style_flags p)
        { 
            string_1_=s; string_2_=null; padding_=p; pad_initializers_=false; 
        }

        public append_string(
            String s1, 
            String s2, 
            common_padding_techniques.style_flags p, 
            Boolean pad_initializers )
        { 
            string_1_=s1; string_2_=s2; padding_=p; pad_initializers_=pad_initializers; 
        }

        /// <summary>
        /// The message s always comes first. With pad_initializers, string_1_ is decorated and
        /// string_2_ follows it. Otherwise both are joined and decorated as a single second part.
        /// </summary>
        public String exec(String s)
        {
            return string_2_ != null ?
                (pad_initializers_ ?
                    common_padding_techniques.exec( padding_, s, string_1_, string_2_ ) :
                    common_padding_techniques.exec( padding_, s, string_1_ + string_2_ )) :
                common_padding_techniques.exec( padding_, s, string_1_ ); 
        }
    }

    public class prepend_string
    {
        private String string_1_;
        private String string_2_;
        private common_padding_techniques.style_flags padding_;
        private Boolean pad_initializers_;

        public prepend_string( String s, common_padding_techniques.style_flags p )
        { 
            string_1_=s; string_2_=null; padding_=p; pad_initializers_=false; 
        }

        public prepend_string(String s1, String s2,
            common_padding_techniques.style_flags p, 
            Boolean pad_initializers )
        { 
            string_1_=s1; string_2_=s2; padding_=p; pad_initializers_=pad_initializers; 
        }

        /// <summary>
        /// The message s comes last. With pad_initializers, string_2_ is decorated and s follows
        /// it. Otherwise s itself is the decorated part after string_1_ + string_2_.
        /// </summary>
        public String exec(String s)
        {
            return string_2_!=null ?
                ( pad_initializers_ ?
                    common_padding_techniques.exec( padding_, string_1_, string_2_, s ) :
                    common_padding_techniques.exec( padding_, string_1_+string_2_, s ) ) :
                common_padding_techniques.exec(padding_, string_1_, s ); 
        }
    }
}
