using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using ItemContainerGenerator = System.Windows.Controls.ItemContainerGenerator;

using _IG = System.Windows.Controls.Primitives.IItemContainerGenerator;
using _ICG = System.Windows.Controls.ItemContainerGenerator;

/// <summary>
/// ItemContainerManager2 is a proxy for the IItemContainerGenerator of its owner list box.
/// </summary>
internal class ItemContainerManager2
{
    /// <summary>
    /// Number of containers generated forward from a missing index in one pass, so neighbouring
    /// items are realised along with the requested one.
    /// </summary>
    private const int RealizedHalfExtent = 5;

    private GcListBox _owner;

    public ItemContainerManager2(GcListBox owner)
    {
        _owner = owner;
    }

    private GcListBox Owner
    {
        get { return _owner; }
    }

    /// <summary>
    /// Both properties return the same generator, typed as the interface and as the concrete class,
    /// to reach members available on each.
    /// </summary>
    private _IG ItemContainerGenerator
    {
        get { return _owner.ItemContainerGenerator; }
    }

    private _ICG ItemContainerGeneratorInternal
    {
        get { return _owner.ItemContainerGenerator; }
    }

    private ColumnSorter Sorter
    {
        get { return _owner.Sorter; }
    }

    private int ItemsCount
    {
        get { return _owner.Items.Count; }
    }

    /// <summary>
    /// Returns the container (such as ListBoxItem) that is created for the item in the position specified by index.
    /// </summary>
    /// <param name="index">The position in the item's collection.</param>
    /// <returns></returns>
    public DependencyObject GetContainer(int index, bool generateIfNotCreatedYet)
    {
        return GetContainer(index, GeneratorDirection.Forward, generateIfNotCreatedYet);
    }
    /// <summary>
    /// Index is a display index and is mapped to a source index through the sorter before the
    /// generator is queried, since the generator works in source order.
    /// </summary>
    public DependencyObject GetContainer(int index, GeneratorDirection direction, bool generateIfNotCreatedYet)
    {
        // Out-of-range indices, including any index on an empty list, return null rather than
        // throwing.
        if ((index < 0) || (index >= _owner.Items.Count))
        {
            return null;
        }
        int genIndex = Sorter.ToSourceIndex(index);

        DependencyObject container = ItemContainerGeneratorInternal.ContainerFromIndex(genIndex);

        if (container != null || !generateIfNotCreatedYet)
        {
            return container;
        }

        _IG gen = ItemContainerGenerator;

        // Generation always runs forward from the requested item, whatever direction is passed in;
        // direction only affects how a session steps.
        using (gen.StartAt(gen.GeneratorPositionFromIndex(genIndex), GeneratorDirection.Forward, true))
        {
            bool newlyRealized;

            for (int j = 0; j < RealizedHalfExtent; ++j)
            {
                container = gen.GenerateNext(out newlyRealized);
                if (container == null)
                {
                    break;
                }
                // Only newly realised containers are prepared; reused ones already are.
                if (newlyRealized)
                {
                    gen.PrepareItemContainer(container);
                }
            }
        }
        // The container is read again after generation because the last generated object may be a
        // later item, not the one requested.
        container = ItemContainerGeneratorInternal.ContainerFromIndex(genIndex);
        return container;
    }

    /// <summary>
    /// ItemsControl.ItemContainerGenerator.IndexFromContainer
    /// </summary>
    /// <param name="container"></param>
    /// <returns>-1 : not exists. otherwise index.</returns>
    public int GetIndex(DependencyObject container)
    {
        int index = ItemContainerGeneratorInternal.IndexFromContainer(container);

        if (index < 0)
        {
            return -1;
        }

        // Source indices are mapped back to display order only when a sort direction is set;
        // unsorted, both orders coincide.
        if (Sorter.SortDirection.HasValue)
        {
            index = Sorter.ToDisplayIndex(index);
        }

        return index;
    }

    private GenerationSession session = null;
    /// <summary>
    /// Starts a continuous generation from the given index in the given direction.
    /// Only one session can be open at a time; dispose it to end it.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="generatorDirection"></param>
    /// <returns></returns>
    public GenerationSession BeginSession(int index, GeneratorDirection generatorDirection)
    {
        // A second session while one is open throws, so a session must be disposed before another
        // begins.
        if (session != null)
        {
            throw new InvalidOperationException();
        }
        session = new GenerationSession(this, index, generatorDirection);
        return session;
    }

    public DependencyObject GetNextContainer()
    {
        return GetNextContainer(true);
    }
    /// <summary>
    /// Generate next Container from current position and session
    /// </summary>
    /// <param name="generateWhenNotExists">generate container or not, when it doesn't exist.</param>
    /// <returns></returns>
    public DependencyObject GetNextContainer(bool generateWhenNotExists)
    {
        // Calling this outside a session throws.
        if (session == null)
        {
            throw new NotSupportedException();
        }
        DependencyObject container = GetContainer(session.Index, session.Direction, generateWhenNotExists);
        // The index steps past the list bounds too; later calls then return null from GetContainer
        // instead of failing.
        if (session.Direction == GeneratorDirection.Forward)
        {
            session.Index++;
        }
        else
        {
            session.Index--;
        }

        return container;
    }

    public class GenerationSession : IDisposable
    {
        private ItemContainerManager2 _manager;
        private int _currentIndex;
        private GeneratorDirection _generatorDirection;

        public int Index
        {
            get { return _currentIndex; }
            set { _currentIndex = value; }
        }
        public GeneratorDirection Direction
        {
            get { return _generatorDirection; }
        }
        public GenerationSession(ItemContainerManager2 manager, int index, GeneratorDirection generatorDirection)
        {
            _manager = manager;
            _currentIndex = index;
            _generatorDirection = generatorDirection;
        }

        /// <summary>
        /// Disposing clears the owner's session slot so BeginSession can be called again.
        /// </summary>
        public void Dispose()
        {
            _manager.session = null;
        }
    }
}
