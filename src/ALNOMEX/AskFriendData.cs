/*
 * Holds one request for friend help on a building: its id and name, progress toward need, and a
 * calculation id. The building object itself is looked up by id on the buildings layer only when
 * first read, and then cached.
 */
namespace ALNOMEX
{
    public struct AskFriendData
    {
        public string buildGUID;
        public string buildName;
        public int progress;
        public int need;
        public int calculationId;

        private ITileBuilding mBuilding;

        /// <summary>
        /// When need is zero or less, the id and name are stored as null, so IsEmpty reports true.
        /// For example, need=0 gives an empty entry even when a guid is passed.
        /// </summary>
        public AskFriendData( string buildGUID, string buildName, int progress, int need, int calculationId )
        {
            mBuilding = null;
            this.buildGUID = need > 0 ? buildGUID : null;
            this.buildName = need > 0 ? buildName : null;
            this.progress = progress;
            this.need = need;
            this.calculationId = calculationId;
        }

        public AskFriendData( ITileBuilding building, int progress, int need, int calculationId )
            : this( building != null ? building.id : string.Empty,
                    building != null ? building.Name : string.Empty,
                    progress,
                    need,
                    calculationId )
        {
            // Reading the building property here runs its lookup by id, so the cache is filled
            // during construction. A null building or need<=0 leaves the id empty, and the cache
            // stays null.
            mBuilding = this.building;
        }

        public ITileBuilding building
        {
            get
            {
                if ( mBuilding == null )
                {
                    string guid = buildGUID;
                    mBuilding = string.IsNullOrEmpty( guid ) || Render.Instance == null
                        ? null
                        : Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>( tile => tile.id == guid );
                }
                return mBuilding;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty( buildGUID );
            }
        }

        public override string ToString()
        {
            return string.Format( "building={0}({1}) progress={2}/{3} calculationId={4}",
                                  building != null ? building.Name : string.Empty,
                                  building != null ? building.id : "null",
                                  progress,
                                  need,
                                  calculationId );
        }

        public static readonly AskFriendData Empty = default( AskFriendData );
    }
}
