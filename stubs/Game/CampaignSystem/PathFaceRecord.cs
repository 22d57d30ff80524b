// Stand-in for the game host: only what this project calls.
using System;

namespace TaleWorlds.CampaignSystem
{
    // A face of the map's navigation mesh, known by its index.
    public struct PathFaceRecord : IEquatable<PathFaceRecord>
    {
        public PathFaceRecord(int faceIndex)
        {
            FaceIndex = faceIndex;
        }

        public int FaceIndex { get; }

        public bool Equals(PathFaceRecord other)
        {
            return FaceIndex == other.FaceIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is PathFaceRecord other && Equals(other);
        }

        public override int GetHashCode()
        {
            return FaceIndex;
        }
    }
}
