/*
 * Plain record of when a master-data table was last updated, keyed by table name.
 */
using System;

namespace eDoctor.Model
{
    public class MasterDataUpdate
    {
        public virtual long ID { get; set; }
        
        public virtual string MasterDataTable { get; set; }
        
        public virtual DateTime LastUpdate { get; set; }
    }
}
