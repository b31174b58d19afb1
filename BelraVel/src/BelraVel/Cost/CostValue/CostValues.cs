using System.Collections.Generic;
using BelraVel.Util.Exceptions;

namespace BelraVel.Cost.CostValue {
    /// <summary>
    /// Cost components of one route. Every member but Initialize throws NotInitializedException
    /// until a unit cost is set, either by Initialize or by the unitCost constructor.
    /// </summary>
    public class CostValues: ICostValues {
        double unitCost;
        bool initialized;
        List<ICostValue> list;
        double length;
        double avgSlope;
        double maxSlope;

        public CostValues() {
            list = new List<ICostValue>();
        }

        public CostValues(double unitCost)
            : this() {
            Initialize(unitCost);
        }

        public void Initialize(double unitCost) {
            this.unitCost = unitCost;
            initialized = true;
        }

        void ChechkInitialization() {
            if (!initialized) {
                throw new NotInitializedException();
            }
        }
        #region ICostValues Interface Method and Property Implementations
        public int Count {
            get {
                ChechkInitialization();
                return list.Count;
            }
        }

        public double TotalCost {
            get {
                ChechkInitialization();
                double tmp = 0;
                foreach (ICostValue item in list) {
                    tmp += item.Cost;
                }
                // Length is charged at unitCost on top of the components. Example: components 100
                // and 50, unitCost 2 and Length 30 give 100 + 50 + 2 * 30 = 210.
                tmp += (unitCost * this.Length);
                return tmp;
            }
        }

        public double Length {
            get {
                ChechkInitialization();
                return this.length;
            }
            set {
                ChechkInitialization();
                this.length = value;
            }
        }

        public double AvgSlope {
            get {
                ChechkInitialization();
                return this.avgSlope;
            }
            set {
                ChechkInitialization();
                this.avgSlope = value;
            }
        }

        public double MaxSlope {
            get {
                ChechkInitialization();
                return this.maxSlope;
            }
            set {
                ChechkInitialization();
                this.maxSlope = value;
            }
        }

        /// <summary>
        /// Components are merged by Name. A repeated name adds its Cost into the stored item, and
        /// val itself is not kept, so its Weight is dropped.
        /// </summary>
        public void Add(ICostValue val) {
            ChechkInitialization();
            bool found = false;
            foreach (ICostValue item in list) {
                if (item.Name == val.Name) {
                    found = true;
                    item.Cost = item.Cost + val.Cost;
                }
            }
            if (found == false) {
                list.Add(val);
            }
        }

        public ICostValue GetItem(int index) {
            ChechkInitialization();
            return list[index];
        }
        #endregion
    }
}
