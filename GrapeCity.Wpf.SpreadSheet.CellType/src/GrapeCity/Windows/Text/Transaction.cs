/*
 * Takes a snapshot of each object through m_gzi when created. Rollback hands each snapshot back
 * through m_gzk, while Commit only marks completion. Both drop the snapshots, so Rollback must not
 * follow a Rollback or a Commit.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Windows.Text
{
    [Serializable]
    internal class Transaction
    {
        private Dictionary<ISnapable, object> _snapPackages;

        private bool _transactionCompleted;

        public Transaction(IList<ISnapable> snapableObjects)
        {
            if (snapableObjects == null)
            {
                throw new ArgumentNullException("snapableObjects");
            }

            _snapPackages = new Dictionary<ISnapable, object>();
            foreach (ISnapable snapable in snapableObjects)
            {
                // Dictionary.Add throws when the same object appears twice in the list.
                _snapPackages.Add(snapable, snapable.m_gzi());
            }
        }

        public bool TransactionCompleted
        {
            get
            {
                return _transactionCompleted;
            }
        }

        public virtual void Rollback()
        {
            foreach (KeyValuePair<ISnapable, object> package in _snapPackages)
            {
                package.Key.m_gzk(package.Value);
            }

            // Rollback leaves TransactionCompleted false.
            _snapPackages = null;
        }

        public virtual void Commit()
        {
            _transactionCompleted = true;
            _snapPackages = null;
        }
    }
}
