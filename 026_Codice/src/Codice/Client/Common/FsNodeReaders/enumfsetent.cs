using System;

namespace Codice.Client.Common.FsNodeReaders
{
    /* xlibFts.h */
    [Flags]
    enum FtsOptions {
        /// <summary>
        /// Values combine with |, e.g. FTS_PHYSICAL | FTS_NOCHDIR = 0x14; each must equal the
        /// native constant of the same name.
        /// </summary>
        FTS_NONE		= 0x00000000,
        FTS_COMFOLLOW	= 0x00000001,
        FTS_LOGICAL		= 0x00000002,
        FTS_NOCHDIR		= 0x00000004,
        FTS_NOSTAT		= 0x00000008,
        FTS_PHYSICAL	= 0x00000010,
        FTS_SEEDOT		= 0x00000020,
        FTS_XDEV		= 0x00000040,        
        FTS_WHITEOUT	= 0x00000080,

        /// <summary>
        /// FTS_OPTIONMASK covers the low eight option bits; FTS_NAMEONLY and FTS_STOP lie above it.
        /// </summary>
        FTS_OPTIONMASK	= 0x000000ff,
        FTS_NAMEONLY	= 0x00000100,
        FTS_STOP	    = 0x00000200
    }

    /// <summary>
    /// Hex values equal the octal ones in the trailing comments, e.g. 0x8000 is 0100000; the
    /// permission bits fill the low twelve bits, 0x0FFF.
    /// </summary>
    [Flags]
    enum Mode : int {
        //  File type
	    File		    = 0x8000, //0100000,
	    Directory	    = 0x4000, //0040000,
	    CharDevice      = 0x2000, //0020000,
        FIFO		    = 0x1000, //0010000,

        //  File Mode
        ISUID		    = 0x0800, //0004000, /* set user id on execution */
        ISGID		    = 0x0400, //0002000, /* set group id on execution */
        ISVTX		    = 0x0200, //0001000, /* save swapped text even after use */
        UR		        = 0x0100, //0000400, /* read permission, owner */
        UW      	    = 0x0080, //0000200, /* write permission, owner */
        UX              = 0x0040, //0000100, /* execute/search permission, owner */
        GR              = 0x0020, //0000040, /* read permission, group */
        GW              = 0x0010, //0000020, /* write permission, group */
        GX              = 0x0008, //0000010, /* execute/search permission, group */
        OR              = 0x0004, //0000004, /* read permission, other */
        OW              = 0x0002, //0000002, /* write permission, other */
        OX              = 0x0001  //0000001  /* execute/search permission, other */
    }

    /* xlibFtsEnt.h */
    internal enum FtsInfo : ushort {
        /// <summary>
        /// The ushort backing matches FtsEnt.Info; the values are explicit, not positional.
        /// </summary>
        FTS_D		    =  1,   // preorder directory 
        FTS_DC		    =  2,   // directory that causes cycles 
        FTS_DEFAULT	    =  3,   // none of the above 
        FTS_DNR		    =  4,   // unreadable directory 
        FTS_DOT		    =  5,   // dot or dot-dot 
        FTS_DP		    =  6,   // postorder directory 
        FTS_ERR		    =  7,   // error; errno is set 
        FTS_F		    =  8,   // regular file 
        FTS_INIT	    =  9,   // initialized only 
        FTS_NS		    = 10,   // stat(2) failed 
        FTS_NSOK	    = 11,   // no stat(2) requested 
        FTS_SL		    = 12,   // symbolic link 
        FTS_SLNONE	    = 13,   // symbolic link without target 
        FTS_W		    = 14,   // whiteout object 
    }

    internal enum FtsInstructions : ushort {
        /// <summary>
        /// Declared out of numeric order; each explicit value, not its position, sets the constant.
        /// </summary>
        FTS_NOINSTR	    = 3,     // no instructions 
        FTS_AGAIN	    = 1,     // read node again 
        FTS_FOLLOW	    = 2,     // follow symbolic link 
        FTS_SKIP	    = 4     // discard node 
    }

    /// <summary>
    /// The ushort backing matches FtsEnt.Flags; both bits may be set together, giving 3.
    /// </summary>
    [Flags]
    internal enum FtsFlags : ushort {
        FTS_DONTCHDIR	= 1,     // don't chdir .. to the parent 
        FTS_SYMFOLLOW	= 2     // followed a symlink to get here 
    }
}
