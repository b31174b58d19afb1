/*
 * Collects GridSegment values in a fixed in-memory array. Each time the array is full, its whole
 * contents are appended to a temporary file in binary form and the array is reused. GetAll streams
 * every record back, first all spilled blocks from the file in the order they were written and
 * then the records still in memory, so enumeration keeps insertion order. Dispose deletes the
 * temporary file and drops the array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BelraVel.Util
{
    internal class ExtendingList : IDisposable
    {
        /// <summary>
        /// Capacity of the in-memory array, 1,048,576 records. A spill always writes exactly this
        /// many.
        /// </summary>
        private const int bufferSize = 1048576 ;
        private const int readWriteBufferSize = 1024; //Buffer.arrayIndex must  equal devide of bufferSize :2, 4,8,32,64,128,256,512,1024;
        /// <summary>
        /// Chunks per spill. loopCount times readWriteBufferSize must equal bufferSize so each
        /// buffered record is written exactly once.
        /// </summary>
        private const int loopCount = 1024; // bufferSize / readWriteBufferSize;

        private string _tmpFilePath;
        /// <summary>
        /// Created lazily with Path.GetTempFileName on first use, so no file exists until a spill,
        /// a GetAll after a spill, or Dispose reads this property.
        /// </summary>
        private string TmpFilePath
        {
            get
            {
                if (_tmpFilePath == null )
                {
                    _tmpFilePath = Path.GetTempFileName();
                }
                return _tmpFilePath ;
            }
        }


        private GridSegment[] arr;
        private int arrayIndex;
        private int serializationCount;

        public ExtendingList()
        {
            arrayIndex = 0;
            serializationCount = 0;
            arr = new GridSegment[bufferSize];
        }
        public void Add(GridSegment item)
        {
            // The spill happens on the add after the array fills. The 1,048,577th call writes the
            // first 1,048,576 records to disk, resets arrayIndex to 0 and stores the new item at
            // slot 0.
            if (arrayIndex ==bufferSize)
            {

                //serialization
                int lpos = 0;
                // One reusable chunk, sized as 1024 times the marshalled size of GridSegment. Each
                // pass writes fresh values from position 0 over the previous chunk before the
                // whole array is appended to the file.
                byte[] bytes = new byte[readWriteBufferSize * Marshal.SizeOf((object)arr[0])];
                using (Stream stream = new FileStream(TmpFilePath, FileMode.Append, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        for (int i = 0; i < loopCount; i++)
                        {
                            lpos = i * readWriteBufferSize;
                            using (Stream chunkStream = new MemoryStream(bytes, true))
                            {
                                using (BinaryWriter chunkWriter = new BinaryWriter(chunkStream))
                                {
                                    for (int j = 0; j < readWriteBufferSize; j++)
                                    {
                                        var gridSegment = arr[lpos + j];
                                        chunkWriter.Write(gridSegment.slope);
                                        chunkWriter.Write(gridSegment.lateralSlope);
                                        chunkWriter.Write(gridSegment.startX);
                                        chunkWriter.Write(gridSegment.startY);
                                        chunkWriter.Write(gridSegment.startZ);
                                        chunkWriter.Write(gridSegment.endX);
                                        chunkWriter.Write(gridSegment.endY);
                                        chunkWriter.Write(gridSegment.endZ);
                                    }
                                }
                            }
                            writer.Write(bytes);
                        }
                    }
                }

                arrayIndex = 0;
                serializationCount++;
            }
            arr[arrayIndex++] = item;


        }

        public IEnumerable<GridSegment> GetAll()
        {

            if (serializationCount>0)
            {
                using (Stream stream = new FileStream(TmpFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        for (int i = 0; i < loopCount * serializationCount; i++)
                        {
                            // Reads back one chunk of the same size the writer appended. It then
                            // decodes 1024 records field by field, in the exact order they were
                            // written.
                            var bytes = reader.ReadBytes(Marshal.SizeOf((object)arr[0]) * readWriteBufferSize);
                            using (Stream chunkStream = new MemoryStream(bytes))
                            {
                                using (BinaryReader chunkReader = new BinaryReader(chunkStream))
                                {
                                    for (int j = 0; j < readWriteBufferSize; j++)
                                    {
                                        GridSegment gridSegment;
                                        gridSegment.slope = chunkReader.ReadSingle();
                                        gridSegment.lateralSlope = chunkReader.ReadSingle();
                                        gridSegment.startX = chunkReader.ReadUInt32();
                                        gridSegment.startY = chunkReader.ReadUInt32();
                                        gridSegment.startZ = chunkReader.ReadSingle();
                                        gridSegment.endX = chunkReader.ReadUInt32();
                                        gridSegment.endY = chunkReader.ReadUInt32();
                                        gridSegment.endZ = chunkReader.ReadSingle();
                                        yield return gridSegment;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            //buffer result
            for (int i = 0; i < arrayIndex; i++)
            {
                yield return arr[i];               
            }

        }
        public int Count
        {
            get
            {
                // Spilled blocks are always full, so, for example, 2,500,000 adds give 2 ×
                // 1,048,576 + 402,848.
                return (serializationCount)* bufferSize+arrayIndex;
            }
        }

        public void Dispose()
        {
            // Reading TmpFilePath creates an empty temp file if none was made yet, and that file
            // is deleted here at once.
            File.Delete(TmpFilePath);
            arr = null;
        }
    }
}
