/*
 * Wraps a file's whole byte content so it can be diffed as a sequence of single bytes, with Size
 * and NumElements both equal to the byte count. Equality with another GenericFile compares sizes
 * first and then a content hash. The hash is computed once, on first access, with whatever
 * algorithm HashAlgorithmProvider returns at that moment, and is then cached in mHash.
 */
using System.IO;

namespace Codice.CM.Client.Differences
{
    public class GenericFile : IFileDiffComparable, IDiffComparable
    {
      public byte[] Hash
        {
            get
            {
                // Once cached, the hash keeps its algorithm even if HashAlgorithmProvider switches
                // later. An MD5 hash (16 bytes) compared with a SHA-1 hash (20 bytes) then fails
                // the length check in EqualsHash.
                if (mHash == null)
                {
                    mHash = HashAlgorithmProvider.GetHashAlgorithm().ComputeHash(mSourceData);                }
                return mHash;
            }
        }

        public virtual int Size
        {
            get
            {
                return mSourceData.Length;
            }
        }

        public virtual int NumElements
        {
            get
            {
                return mSourceData.Length;
            }
        }

        public virtual object GetElement(int index)
        {
            return mSourceData[index];
        }


        /// <summary>
        /// Leaves mSourceData null; a subclass using this constructor must fill it before Size,
        /// Hash or SaveAs are used.
        /// </summary>
        protected GenericFile()
        {
        }

        public GenericFile(string fileName)
        {
            FileStream fileStream = new FileStream(
                fileName,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
			
            BinaryReader reader = new BinaryReader(fileStream);

            // The stream length is cast to int and the whole file is read into memory in one call.
            int iSize = (int)fileStream.Length;

            mSourceData = reader.ReadBytes(iSize);

            reader.Close();
            fileStream.Close();
		}

        public virtual void SaveAs(string fileName)
        {
            FileStream fileStream = new FileStream(
                fileName,
                FileMode.Create,
                FileAccess.Write,
                FileShare.Read);
			
            BufferedStream stream = new BufferedStream(fileStream);

            // Exactly Size bytes are written, and FileMode.Create truncates any existing target
            // first.
            stream.Write(mSourceData,0,Size);

            stream.Close();
            fileStream.Close();
        }

        public virtual bool Equals(IDiffComparable file)
        {
            GenericFile concreteFile = file as GenericFile;

            if(concreteFile==null)
                return false;

            // Checking the cheap size first means files of different lengths are never hashed.
            if(concreteFile.Size!=this.Size)
                return false;

            return EqualsHash(concreteFile.Hash,this.Hash);
        }

        protected virtual bool EqualsHash(byte[] hash1,byte[] hash2)
        {
            // The arrays are compared byte by byte, with no early exit on reference equality.
            if(hash1.Length != hash2.Length)
            {
                return false;
            }

            for(int i = 0; i < hash1.Length; i++)
            {
                if(hash1[i] != hash2[i])
                {
                    return false;
                }
            }
            return true;
        }

        protected byte[] mSourceData;
        protected byte[] mHash;
    }
}
