/*
 * Fetches revision data packets from the repository through the item handler and attaches the
 * current decryptor to each one. GetSegmentData asks for one segment of one revision;
 * GetSmallFilesData asks for several revisions in one call.
 */
using Codice.CM.Common;
using Codice.CM.Common.Encryption;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Download
{
    /// <summary>
    /// Asks the repository server for revision data; every packet carries the decryptor so its
    /// reader can decrypt the data.
    /// </summary>
    public class StandardDataPacketDownloader
    {
        public StandardDataPacketDownloader(
            RepId repId, IItemHandler itemHandler, IDataDecryptor decryptor)
        {
            mRepId = repId;
            mItemHandler = itemHandler;
            mDecryptor = decryptor;
        }

        public IDataDecryptor GetDecryptor()
        {
            return mDecryptor;
        }

        public void SetDecryptor(IDataDecryptor decryptor)
        {
            // Only packets fetched after this call get the new decryptor.
            mDecryptor = decryptor;
        }

        public DataPacket GetSegmentData(long revId, ulong segment)
        {
            DataPacket result = mItemHandler.GetObjectData(
                mRepId, revId, EnumDataType.enData, segment);

            return SetCryptoInfo(result);
        }

        public DataPacket GetSmallFilesData(long[] revIds)
        {
            EnumDataType[] types = new EnumDataType[revIds.Length];
            // Left all zero, so segment 0 of each revision is requested.
            ulong[] segments = new ulong[revIds.Length];

            for (int i = 0; i < revIds.Length; i++)
                types[i] = EnumDataType.enData;

            DataPacket result = mItemHandler.GetObjectsData(
                mRepId, new LongArray(revIds), types, new ULongArray(segments));

            return SetCryptoInfo(result);
        }

        DataPacket SetCryptoInfo(DataPacket packet)
        {
            // A null packet is returned as null, with no crypto info set.
            if (packet != null)
                packet.SetCryptoInfo(mDecryptor, null);

            return packet;
        }

        readonly RepId mRepId;
        readonly IItemHandler mItemHandler;
        IDataDecryptor mDecryptor;
    }
}
