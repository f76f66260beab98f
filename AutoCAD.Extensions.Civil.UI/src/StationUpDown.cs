/*
 * Numeric up-down for stations: values are shown and parsed as Station text, and the allowed range
 * follows whichever alignment or profile was assigned most recently. Each id change opens the
 * object in a transaction and copies its starting and ending stations into Minimum and Maximum.
 */
using AutoCAD.Extensions.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using NTI.Toolkit.WPF.Controls;
using System.Windows;

using AutoCAD.Extensions.DatabaseServices;
namespace AutoCAD.Extensions.Civil.UI
{
	public class StationUpDown : NumberUpDown
	{
		public static readonly DependencyProperty AlignmentIdProperty =
			DependencyProperty.Register(nameof(AlignmentId), typeof(ObjectId<Alignment>), typeof(StationUpDown), new PropertyMetadata(ObjectId<Alignment>.Null, AlignmentIdChanged));

		private static void AlignmentIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is StationUpDown updown && e.NewValue is ObjectId<Alignment> alignmentId)
			{
				// A null alignment id keeps the current range, so clearing the property does not
				// reset Minimum and Maximum.
				if(!alignmentId.IsNull)
				{
					TransactionHelper.Wrap((ta) =>
					{
						using var alignment = alignmentId.GetObject(ta);
						updown.Minimum = alignment.StartingStation;
						updown.Maximum = alignment.EndingStation;
					});
				}
			}
		}
		public ObjectId<Alignment> AlignmentId
		{
			get { return (ObjectId<Alignment>)GetValue(AlignmentIdProperty); }
			set { SetValue(AlignmentIdProperty, value); }
		}

		public static readonly DependencyProperty ProfileIdProperty =
			DependencyProperty.Register(nameof(ProfileId), typeof(ObjectId<Profile>), typeof(StationUpDown), new PropertyMetadata(ObjectId<Profile>.Null, ProfileIdChanged));
		
		/// <summary>
		/// Uses the profile's own station span, which replaces any range set from AlignmentId.
		/// Assigning AlignmentId after ProfileId brings back the alignment's range.
		/// </summary>
		private static void ProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is StationUpDown updown && e.NewValue is ObjectId<Profile> profileId)
			{
				if(!profileId.IsNull)
				{
					TransactionHelper.Wrap((ta) =>
					{
						using var profile = profileId.GetObject(ta);
						updown.Minimum = profile.StartingStation;
						updown.Maximum = profile.EndingStation;
					});

				}
			}
		}

		public ObjectId<Profile> ProfileId
		{
			get { return (ObjectId<Profile>)GetValue(ProfileIdProperty); }
			set { SetValue(ProfileIdProperty, value); }
		}

		/// <summary>
		/// Each value is wrapped in a Station before display, so the text uses the station format
		/// rather than a plain number.
		/// </summary>
		protected override string Format(double value) => new Station(value).ToString();
		protected override bool TryParse(string text, out double value)
		{
			var result = Station.TryParse(text, out var station);
			// The value is read from station even when parsing fails; callers should rely only on the
			// returned flag.
			value = station.Value;
			return result;
		}
	}
}
