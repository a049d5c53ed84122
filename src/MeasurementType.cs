/*
 * Bindable description of a measurement built from one or two blocks, each made from a group and
 * an index. The constructors fill Blocks and build Description from each block's file prefix under
 * the given mapping, joining two prefixes with " x ". IsSelected is a separate flag that no
 * constructor sets.
 */
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Mvvm;

namespace TordeZo.BuildingAcoustics
{
    public class MeasurementType : BindableBase
    {
        /// <summary>
        /// With the default index of 0, a single group gives a one-element Blocks array.
        /// </summary>
        public MeasurementType(Mapping mapping, Group group, int index = 0)
        {
            Block block = new Block(group, index);
            Blocks = new[] { block };
            Description = block.ToFilePrefix(mapping);
        }
        /// <summary>
        /// Both blocks share one index; the five-argument overload lets the two groups use
        /// different indices.
        /// </summary>
        public MeasurementType(Mapping mapping, Group group1, Group group2, int index)
        {
            Block block1 = new Block(group1, index);
            Block block2 = new Block(group2, index);
            Blocks = new[] { block1, block2 };
            Description = block1.ToFilePrefix(mapping) + " x " + block2.ToFilePrefix(mapping);
        }
        public MeasurementType(Mapping mapping, Group group1, int index1, Group group2, int index2)
        {
            Block block1 = new Block(group1, index1);
            Block block2 = new Block(group2, index2);
            Blocks = new[] { block1, block2 };
            Description = block1.ToFilePrefix(mapping) + " x " + block2.ToFilePrefix(mapping);
        }

        public Block[] Blocks
        {
            get => _Blocks;
            set => SetProperty(ref _Blocks, value);
        }
        private Block[] _Blocks;

        public string Description
        {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }
        private string _Description;

        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }
        private bool _IsSelected;
    }
}
