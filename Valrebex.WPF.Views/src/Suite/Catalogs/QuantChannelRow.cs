/*
 * Presents one quantifier or qualifier of a Quant as an editable grid row, with nullable
 * properties that read through to the underlying Quant, Qualifier and Channel and write edits
 * straight back to them. Setters normalize their input and return early on no-op changes (doubles
 * within 1e-12, strings compared ordinally); every change that is written calls MarkDirty to flag
 * the active batch's data as changed. Channel selection works through text labels:
 * FormatChannelLabel builds a label, ChannelSourceList offers the labels for a ComboBox, and
 * SetChannelFromLabel maps an edited label back to a channel and passes it to AssignChannel.
 * Channel is re-resolved on every access, so once a channel is reassigned the other channel
 * properties follow it at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrebex.Core;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Shared.Core.Enums;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    /// <summary>
    /// One row in the QuantChannel grid – wraps a Quant or Qualifier.
    /// </summary>
    internal sealed class QuantChannelRow
    {
        /// <summary>
        /// Every row takes its analyte, QntKey and quantifier channel from this Quant; edits are
        /// written into it or into its Qualifier and Channel objects.
        /// </summary>
        public required Quant Quant { get; init; }
        /// <summary>
        /// Non-null when this row represents a qualifier; null for quantifier.
        /// </summary>
        public Qualifier? Qualifier { get; init; }
        /// <summary>
        /// 1-based index among qualifiers (0 for quantifier).
        /// </summary>
        public int RoleIndex { get; init; }

        public Analyte? Analyte => Quant.Analyte;
        /// <summary>
        /// A row is the quantifier exactly when no Qualifier was supplied; Role, Channel, Percent,
        /// Tolerance and AssignChannel all branch on this.
        /// </summary>
        public bool IsQuantifier => Qualifier == null;

        public string AnalyteName => Analyte?.Name ?? string.Empty;
        public string AcqKey => Analyte?.AcqKey ?? string.Empty;
        public string QntKey
        {
            get => Quant.QntKey ?? string.Empty;
            set
            {
                // Trimming and mapping null to empty make " A1 " and "A1" the same key, so
                // re-entering an unchanged key returns without marking data dirty.
                string next = value?.Trim() ?? string.Empty;
                if (string.Equals(Quant.QntKey, next, StringComparison.Ordinal))
                    return;
                Quant.QntKey = next;
                MarkDirty();
            }
        }
        /// <summary>
        /// For example, the quantifier row shows "T" and a row with RoleIndex 2 shows "Q2".
        /// </summary>
        public string Role => IsQuantifier ? "T" : $"Q{RoleIndex}";

        /// <summary>Channel for this row (quantifier or qualifier).</summary>
        public Channel? Channel => IsQuantifier ? Quant.Channel : Qualifier!.Channel;

        public string ChannelLabel
        {
            get => FormatChannelLabel(Channel);
            set => SetChannelFromLabel(value);
        }

        public double? Mass1
        {
            get => Channel?.Mass1;
            set
            {
                // A cleared cell (null) or a NaN or infinite entry is ignored, so Mass1 keeps its
                // stored value; the 1e-12 check stops the grid's write-back of an unchanged value
                // from marking data dirty.
                if (Channel == null || !value.HasValue || !double.IsFinite(value.Value))
                    return;
                if (Math.Abs(Channel.Mass1 - value.Value) < 1e-12)
                    return;
                Channel.Mass1 = value.Value;
                MarkDirty();
            }
        }

        public double? Mass2
        {
            get => Channel?.Mass2;
            set
            {
                if (Channel == null || !value.HasValue || !double.IsFinite(value.Value))
                    return;
                if (Math.Abs(Channel.Mass2 - value.Value) < 1e-12)
                    return;
                Channel.Mass2 = value.Value;
                MarkDirty();
            }
        }

        public double? CollisionEnergy
        {
            get => Channel?.CollisionEnergy;
            set
            {
                if (Channel == null)
                    return;
                // Unlike the masses, null is accepted here and clears the collision energy;
                // NullableDoubleEquals treats two nulls as equal, so clearing an already-empty
                // value is a no-op.
                if (NullableDoubleEquals(Channel.CollisionEnergy, value))
                    return;
                Channel.CollisionEnergy = value;
                MarkDirty();
            }
        }

        public IonPolarity? IonPolarity
        {
            get => Channel?.IonPolarity;
            set
            {
                if (Channel == null)
                    return;
                if (Channel.IonPolarity == value)
                    return;
                Channel.IonPolarity = value;
                MarkDirty();
            }
        }

        public double? Percent
        {
            // Percent, Tolerance and UseGeneralTolerance read null on the quantifier row, and
            // their setters do nothing there because only a Qualifier carries these values.
            get => Qualifier?.Percent;
            set
            {
                if (Qualifier == null || !value.HasValue || !double.IsFinite(value.Value))
                    return;
                if (Math.Abs(Qualifier.Percent - value.Value) < 1e-12)
                    return;
                Qualifier.Percent = value.Value;
                MarkDirty();
            }
        }

        public double? Tolerance
        {
            get => Qualifier?.Tolerance;
            set
            {
                if (Qualifier == null || !value.HasValue || !double.IsFinite(value.Value))
                    return;
                if (Math.Abs(Qualifier.Tolerance - value.Value) < 1e-12)
                    return;
                Qualifier.Tolerance = value.Value;
                MarkDirty();
            }
        }

        public bool? UseGeneralTolerance
        {
            get => Qualifier?.UseGeneralTolerance;
            set
            {
                if (Qualifier == null || !value.HasValue)
                    return;
                if (Qualifier.UseGeneralTolerance == value.Value)
                    return;
                Qualifier.UseGeneralTolerance = value.Value;
                MarkDirty();
            }
        }

        public bool? UseGeneralAreaThreshold
        {
            get => Channel?.UseGeneralAreaThreshold;
            set
            {
                if (Channel == null || !value.HasValue)
                    return;
                if (Channel.UseGeneralAreaThreshold == value.Value)
                    return;
                Channel.UseGeneralAreaThreshold = value.Value;
                MarkDirty();
            }
        }

        public double? AreaThreshold
        {
            // A NaN or infinite threshold in the model is shown as an empty cell.
            get => Channel != null ? FiniteOrNull(Channel.AreaThreshold) : null;
            set
            {
                if (Channel == null)
                    return;
                // An empty or non-finite entry is stored as NaN, which unsets the threshold.
                // Because NullableDoubleEquals counts NaN and NaN as equal, clearing an
                // already-unset threshold does not mark dirty.
                double next = value.HasValue && double.IsFinite(value.Value) ? value.Value : double.NaN;
                if (NullableDoubleEquals(Channel.AreaThreshold, next))
                    return;
                Channel.AreaThreshold = next;
                MarkDirty();
            }
        }

        /// <summary>
        /// Read-only and computed by Channel; non-finite results are shown as empty.
        /// </summary>
        public double? EffectiveAreaThreshold => Channel != null ? FiniteOrNull(Channel.EffectiveAreaThreshold) : null;

        public double? FragmentorVoltage
        {
            get => Channel?.FragmentorVoltage;
            set
            {
                if (Channel == null)
                    return;
                if (NullableDoubleEquals(Channel.FragmentorVoltage, value))
                    return;
                Channel.FragmentorVoltage = value;
                MarkDirty();
            }
        }

        public double? Mass1BeginOffset
        {
            get => Channel?.Mass1BeginOffset;
            // All four offset properties go through SetChannelDouble and follow the same rules as
            // Mass1 and Mass2.
            set => SetChannelDouble(value, c => c.Mass1BeginOffset, (c, v) => c.Mass1BeginOffset = v);
        }

        public double? Mass1EndOffset
        {
            get => Channel?.Mass1EndOffset;
            set => SetChannelDouble(value, c => c.Mass1EndOffset, (c, v) => c.Mass1EndOffset = v);
        }

        public double? Mass2BeginOffset
        {
            get => Channel?.Mass2BeginOffset;
            set => SetChannelDouble(value, c => c.Mass2BeginOffset, (c, v) => c.Mass2BeginOffset = v);
        }

        public double? Mass2EndOffset
        {
            get => Channel?.Mass2EndOffset;
            set => SetChannelDouble(value, c => c.Mass2EndOffset, (c, v) => c.Mass2EndOffset = v);
        }

        public string Integrator
        {
            get => Channel?.Integrator ?? string.Empty;
            set
            {
                if (Channel == null)
                    return;
                string next = value?.Trim() ?? string.Empty;
                if (string.Equals(Channel.Integrator, next, StringComparison.Ordinal))
                    return;
                Channel.Integrator = next;
                MarkDirty();
            }
        }

        public int? SavitzkyGolaySmoothPolynomialOrder
        {
            get => Channel?.SavitzkyGolaySmoothPolynomialOrder;
            set
            {
                // A null from a cleared cell is ignored and the stored order is kept; the
                // point-count property below works the same way.
                if (Channel == null || !value.HasValue)
                    return;
                if (Channel.SavitzkyGolaySmoothPolynomialOrder == value.Value)
                    return;
                Channel.SavitzkyGolaySmoothPolynomialOrder = value.Value;
                MarkDirty();
            }
        }

        public int? SavitzkyGolaySmoothPeakPointCount
        {
            get => Channel?.SavitzkyGolaySmoothPeakPointCount;
            set
            {
                if (Channel == null || !value.HasValue)
                    return;
                if (Channel.SavitzkyGolaySmoothPeakPointCount == value.Value)
                    return;
                Channel.SavitzkyGolaySmoothPeakPointCount = value.Value;
                MarkDirty();
            }
        }

        /// <summary>
        /// The get and set delegates pick which Channel field to compare and write. Channel is
        /// resolved again on each use, so the current quantifier or qualifier channel is the one
        /// edited.
        /// </summary>
        private void SetChannelDouble(double? value, Func<Channel, double> get, Action<Channel, double> set)
        {
            if (Channel == null || !value.HasValue || !double.IsFinite(value.Value))
                return;
            if (Math.Abs(get(Channel) - value.Value) < 1e-12)
                return;
            set(Channel, value.Value);
            MarkDirty();
        }

        private static double? FiniteOrNull(double value) =>
            double.IsFinite(value) ? value : null;

        /// <summary>
        /// Item sources for the Channel cell ComboBox (analyte channels).
        /// </summary>
        public IReadOnlyList<object> ChannelSourceList()
        {
            Analyte? analyte = Analyte;
            if (analyte == null)
                return Array.Empty<object>();

            // Produces labels for non-deleted channels ordered by Mass1, then Mass2. Empty labels
            // and labels that differ only by case are dropped, which matches the case-insensitive
            // lookup in SetChannelFromLabel. The labels are boxed to object for the ComboBox
            // ItemsSource.
            return analyte.ChannelList
                .Where(c => !c.IsDeleted)
                .OrderBy(c => c.Mass1)
                .ThenBy(c => c.Mass2)
                .Select(FormatChannelLabel)
                .Where(s => s.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Cast<object>()
                .ToList();
        }

        public void AssignChannel(Channel? channel)
        {
            // The quantifier may be set to null, which leaves it without a channel.
            if (IsQuantifier)
            {
                if (Quant.Channel == channel)
                    return;
                Quant.Channel = channel;
                MarkDirty();
                return;
            }

            // A qualifier row ignores null, so its channel can be replaced but never cleared.
            if (Qualifier == null || channel == null)
                return;

            if (Qualifier.Channel == channel)
                return;

            Qualifier.Channel = channel;
            MarkDirty();
        }

        private void SetChannelFromLabel(string label)
        {
            string text = label?.Trim() ?? string.Empty;
            Analyte? analyte = Analyte;
            if (analyte == null)
                return;

            // An empty label clears the channel on the quantifier row only; on a qualifier row it
            // does nothing.
            if (string.IsNullOrEmpty(text))
            {
                if (IsQuantifier)
                    AssignChannel(null);
                return;
            }

            // Finds the first non-deleted channel of the same analyte whose formatted label equals
            // the typed text, ignoring case.
            Channel? match = analyte.ChannelList
                .Where(c => !c.IsDeleted)
                .FirstOrDefault(c => string.Equals(FormatChannelLabel(c), text, StringComparison.OrdinalIgnoreCase));

            // Text that matches no label leaves the current channel unchanged.
            if (match == null)
                return;

            AssignChannel(match);
        }

        public static string FormatChannelLabel(Channel? channel)
        {
            if (channel == null || channel.IsDeleted)
                return string.Empty;

            // Masses are formatted with the invariant culture and up to four decimals, so
            // 285.07912 becomes "285.0791" and 120.5 becomes "120.5".
            string result = SigNameLabels.FormatChannelMasses(
                channel,
                m => m.ToString("0.####", CultureInfo.InvariantCulture));

            // Append CE if present (primary channels only).
            if (channel.CollisionEnergy is { } ce && double.IsFinite(ce))
            {
                // For example, a primary channel with CE 25 gets " CE=25" and one with CE 12.5
                // gets " CE=12.5"; channels on other detectors get no CE text.
                if (channel.Detector == ChannelDetector.Primary)
                    result += $" CE={ce.ToString("0.##", CultureInfo.InvariantCulture)}";
            }

            // Append polarity if not default.
            if (channel.IonPolarity is { } pol && pol != Valrebex.Shared.Core.Enums.IonPolarity.Undefined && pol != Valrebex.Shared.Core.Enums.IonPolarity.Unassigned)
            {
                // Appends the enum member name.
                result += $" {pol}";
            }

            // When multiple channels share the detector, Mass1, Mass2, and CollisionEnergy, append MasterIndex to disambiguate.
            Analyte? analyte = channel.Analyte;
            // The list includes this channel itself, which is known to be non-deleted at this
            // point. Polarity is not compared, so two channels that differ only in polarity still
            // receive an index. The list is null when the channel has no analyte.
            List<Channel>? matches = analyte?.ChannelList
                .Where(c => !c.IsDeleted
                    && c.Detector == channel.Detector
                    && Math.Abs(c.Mass1 - channel.Mass1) < 1e-9
                    && Math.Abs(c.Mass2 - channel.Mass2) < 1e-9
                    && NullableDoubleEquals(c.CollisionEnergy, channel.CollisionEnergy))
                .ToList();

            // For example, two channels that both show the same masses and "CE=25" each get " #"
            // followed by their own MasterIndex, so their labels differ.
            if (matches != null && matches.Count > 1)
                result += $" #{channel.MasterIndex}";

            return result;
        }

        private static void MarkDirty()
        {
            // Raises the coalesced data-changed flag on the current batch; when there is no batch,
            // nothing happens.
            ApplicationContext.Batch?.Data.SetDataChangedCoalesced(true);
        }

        private static bool NullableDoubleEquals(double? a, double? b)
        {
            if (!a.HasValue && !b.HasValue)
                return true;
            if (!a.HasValue || !b.HasValue)
                return false;
            // Any two non-finite values count as equal, so NaN matches NaN and positive infinity
            // matches negative infinity.
            if (!double.IsFinite(a.Value) && !double.IsFinite(b.Value))
                return true;
            // For example, 1.0 and 1.0 + 1e-13 count as equal, while 1.0 and 1.000001 do not.
            return Math.Abs(a.Value - b.Value) < 1e-12;
        }
    }
}
