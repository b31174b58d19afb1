/*
 * Collects cost components and sums them together with a length-based cost. Initialize, called by
 * the one-argument constructor or directly, must run first: every other member throws
 * NotInitializedException until it has. Adding a component whose name is already present adds its
 * cost into the stored one instead of keeping a second entry.
 */
using System.Collections.Generic;
using BelraVel.Util.Exceptions;

namespace BelraVel.Cost.CostValue {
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

        /// <summary>
        /// May be called again to change the unit cost; the list, the length and the slope values
        /// are kept.
        /// </summary>
        public void Initialize(double unitCost) {
            this.unitCost = unitCost;
            initialized = true;
        }

        void CheckInitialization() {
            if (!initialized) {
                throw new NotInitializedException();
            }
        }
        #region ICostValues Interface Method and Property Implementations
        public int Count {
            get {
                CheckInitialization();
                return list.Count;
            }
        }

        /// <summary>
        /// Sum of the component costs plus unitCost times Length. Example: components of 100 and
        /// 50, unit cost 2 and length 30 give 150 + 60 = 210.
        /// </summary>
        public double TotalCost {
            get {
                CheckInitialization();
                double total = 0;
                foreach (ICostValue item in list) {
                    total += item.Cost;
                }
                total += (unitCost * this.Length);
                return total;
            }
        }

        public double Length {
            get {
                CheckInitialization();
                return this.length;
            }
            set {
                CheckInitialization();
                this.length = value;
            }
        }

        public double AvgSlope {
            get {
                CheckInitialization();
                return this.avgSlope;
            }
            set {
                CheckInitialization();
                this.avgSlope = value;
            }
        }

        public double MaxSlope {
            get {
                CheckInitialization();
                return this.maxSlope;
            }
            set {
                CheckInitialization();
                this.maxSlope = value;
            }
        }

        /// <summary>
        /// Names are matched exactly. On a match only the stored item's Cost grows, its weight is
        /// kept, and val itself is not stored. Since only Add fills the list, each name appears in
        /// it at most once.
        /// </summary>
        public void Add(ICostValue val) {
            CheckInitialization();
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

        /// <summary>
        /// Index order is the order in which names were first added; an index out of range throws
        /// from the list.
        /// </summary>
        public ICostValue GetItem(int index) {
            CheckInitialization();
            return list[index];
        }
        #endregion
    }
}
