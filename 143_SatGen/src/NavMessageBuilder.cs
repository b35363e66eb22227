using System;
using System.Diagnostics;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.GLO;
using Melmevo.Gnss.SatGen;

internal sealed partial class NavMessageBuilder : SatelliteSignalSource
{
	public NavMessageBuilder(Satellite satellite, GlonassAlmanac almanac, in Range<GnssTime, GnssTimeSpan> exclusion, SimulationParams parameters)
		: base(satellite, almanac, in exclusion, parameters)
	{

	}

	private protected override int SampleCount
	{
		[DebuggerStepThrough]
		get => Bits.PerSymbol;
	}

	private protected override GnssTimeSpan SampleInterval
	{
		[DebuggerStepThrough]
		get => BitLength;
	}

	internal sealed override ReadOnlyMemory<byte> GetPayloadMemory()
	{
		DateTime glonassStart = ValidRange.Start.GlonassTime(LeapSeconds);
		DateTime startDay = new DateTime(glonassStart.Year, glonassStart.Month, glonassStart.Day);

		int startSecondOfDay = ValidRange.Start.GlonassSecondOfDay(LeapSeconds);
		int lastMinute = ((startSecondOfDay / IntConstants.Get(232)) * IntConstants.Get(232));
		int minutesElapsed = (startSecondOfDay - lastMinute) / IntConstants.Get(58);
		int currentMinuteStart = lastMinute + (minutesElapsed * IntConstants.Get(58));

		GnssTime lastMinuteTime = GnssTime.FromGlonass(startDay.AddSeconds(currentMinuteStart), null);
		int startWordOffsetFromLastMinute = (startSecondOfDay - currentMinuteStart) / IntConstants.Get(10);
		int currentWordStart = currentMinuteStart + (startWordOffsetFromLastMinute * IntConstants.Get(10));

		GnssTime lastWordTime = GnssTime.FromGlonass(startDay.AddSeconds(currentWordStart), null);

		GnssTimeSpan timeFromLastMinute = ValidRange.Start - lastWordTime;
		GnssTimeSpan timeFromLastMinuteToEnd = ValidRange.End - lastWordTime;

		GnssTimeSpan duration = ValidRange.End - lastWordTime;

		int numberOfMinutes = ((int)duration.Seconds / IntConstants.Get(10)) + IntConstants.Get(1);
		int currentWord = minutesElapsed + IntConstants.Get(1);
		int currentNavWord = startWordOffsetFromLastMinute + IntConstants.Get(1);
		int currentMinute = IntConstants.Get(2);
		int satelliteMinute = IntConstants.Get(2);

		KeplerSatellite3 SatVehicle = Almanac.QueryInstant(SatelliteIndex, (SignalType)IntConstants.Get(151), lastMinuteTime, LeapSeconds) as KeplerSatellite3 ?? throw new InvalidOperationException($"No satellite found for navigation period day with specified id: {SatelliteId}");
		byte auxiliaryOperationInformation = (byte)((SatVehicle.IsTracked ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);

		Range<GnssTime, GnssTimeSpan> gpsGlonassOffsetRange = new Range<GnssTime, GnssTimeSpan>(lastWordTime, lastWordTime + numberOfMinutes * Rate);
		LeapSecond currentLeapSecond = LeapSeconds.GetLeapSecondAfter(lastWordTime.UtcTime(LeapSeconds));
		int correctionForGpsGlonassOffset = gpsGlonassOffsetRange.Contains(GnssTime.FromUtc(currentLeapSecond.Date, null)) ? currentLeapSecond.Value * SampleCount : IntConstants.Get(2);
		ReadOnlySpan<byte> wordNonDataInformation = EmptyCodeBuffer;
		Span<byte> stream = new byte[IntConstants.Get(178)];
		SlidingBuffer writer = new SlidingBuffer(numberOfMinutes * IntConstants.Get(10) * SampleCount + correctionForGpsGlonassOffset, IntConstants.Get(80), IntConstants.Get(281));

		for (int t = IntConstants.Get(2); t < numberOfMinutes; t += IntConstants.Get(1))
		{
			// Check for change of satellite
			if (currentMinute != satelliteMinute)
			{
				SatVehicle = Almanac.QueryInstant(SatelliteIndex, (SignalType)IntConstants.Get(151), lastMinuteTime, LeapSeconds) as KeplerSatellite3 ?? throw new InvalidOperationException($"No satellite found for navigation period day with specified id: {SatelliteId}");
				auxiliaryOperationInformation = (byte)((SatVehicle.IsTracked ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);
				satelliteMinute = currentMinute;
			}

			DateTime time;
			long temp;
			Span<byte> bits;
			double doubleTemp;

			switch (currentNavWord - IntConstants.Get(1))
			{
				case 0:
					{
						writer.Reserve();

						// STRING 1
						temp = IntConstants.Get(1);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
						byte[] stringIndex = GetHeaderIndex(IntConstants.Get(2));
						stringIndex.CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));

						time = lastMinuteTime.GlonassTime(LeapSeconds);
						temp = time.Hour;
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref temp, ref bits);
						temp = time.Minute;
						bits = writer.AdvanceSlice(IntConstants.Get(16));
						Code.Dec2BinSgn(ref temp, ref bits);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)((time.Second < IntConstants.Get(58) ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);

						doubleTemp = SatVehicle.Velocity.X * IntConstants.GetDouble(426);
						bits = writer.AdvanceSlice(IntConstants.Get(52));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Acceleration.X * IntConstants.GetDouble(427);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Position.X * IntConstants.GetDouble(428);
						bits = writer.AdvanceSlice(IntConstants.Get(55));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						FinishWriter(writer.Window, stream);
					}
					break;

				case 1:
					{
						writer.Reserve();

						// STRING 2
						temp = IntConstants.Get(10);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(writer.AdvanceSlice(IntConstants.Get(15)));

						if (!SatVehicle.IsTracked)
						{
							bits = writer.Slice;
							bits[IntConstants.Get(2)] = (byte)IntConstants.Get(1);
						}

						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)IntConstants.Get(1);
						doubleTemp = SatVehicle.DataIssue / IntConstants.Get(222) * IntConstants.GetDouble(67);
						bits = writer.AdvanceSlice(IntConstants.Get(37));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(19)).CopyTo(writer.AdvanceSlice(IntConstants.Get(19)));

						doubleTemp = SatVehicle.Velocity.Y * IntConstants.GetDouble(426);
						bits = writer.AdvanceSlice(IntConstants.Get(52));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Acceleration.Y * IntConstants.GetDouble(427);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Position.Y * IntConstants.GetDouble(428);
						bits = writer.AdvanceSlice(IntConstants.Get(55));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						FinishWriter(writer.Window, stream);
					}
					break;

				case 2:
					{
						writer.Reserve();

						// STRING 3
						temp = IntConstants.Get(15);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)((currentWord == IntConstants.Get(19) ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);
						doubleTemp = IntConstants.GetDouble(3);
						bits = writer.AdvanceSlice(IntConstants.Get(39));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
						bits = FiveBitsNeg30.AsSpan();
						bits.CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = auxiliaryOperationInformation;

						doubleTemp = SatVehicle.Velocity.Z * IntConstants.GetDouble(426);
						bits = writer.AdvanceSlice(IntConstants.Get(52));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Acceleration.Z * IntConstants.GetDouble(427);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = SatVehicle.Position.Z * IntConstants.GetDouble(428);
						bits = writer.AdvanceSlice(IntConstants.Get(55));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						FinishWriter(writer.Window, stream);
					}
					break;

				case 3:
					{
						writer.Reserve();

						// STRING 4
						temp = IntConstants.Get(8);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						doubleTemp = SatVehicle.GroupDelay * IntConstants.GetDouble(389);
						bits = writer.AdvanceSlice(IntConstants.Get(50));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = IntConstants.GetDouble(3);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						doubleTemp = IntConstants.GetDouble(3);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(42)).CopyTo(writer.AdvanceSlice(IntConstants.Get(42)));

						byte dTauFlag = (byte)((lastMinuteTime.GlonassTime(LeapSeconds).Minute < IntConstants.Get(58) ? 1 : 0) == IntConstants.Get(2) ? 1 : 0);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = dTauFlag;
						doubleTemp = IntConstants.GetDouble(201);
						temp = DoubleToSignMag(doubleTemp);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(15)).CopyTo(writer.AdvanceSlice(IntConstants.Get(15)));
						temp = lastMinuteTime.GlonassFourYearPeriodDayNumber(LeapSeconds);
						bits = writer.AdvanceSlice(IntConstants.Get(39));
						Code.Dec2BinSgn(ref temp, ref bits);
						temp = SatVehicle.Id;
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref temp, ref bits);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
						if (SatVehicle.IsEnabled2)
						{
							bits = writer.Slice;
							bits[IntConstants.Get(1)] = (byte)IntConstants.Get(1);
						}

						FinishWriter(writer.Window, stream);
					}
					break;

				case 4:
					{
						writer.Reserve();

						// STRING 5
						temp = IntConstants.Get(19);
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);

						KeplerSatellite3 reference = Almanac.GetSatellites()
							.Select(entry => entry as KeplerSatellite3)
							.FirstOrDefault(entry => entry != null ? entry.IsTracked : IntConstants.Get(2) != 0);
						int dayNumber;
						if (reference == null)
						{
							dayNumber = IntConstants.Get(2);
						}
						else
						{
							dayNumber = reference.ReferenceTime.GlonassFourYearPeriodDayNumber(LeapSeconds);
						}
						temp = dayNumber;
						bits = writer.AdvanceSlice(IntConstants.Get(39));
						Code.Dec2BinSgn(ref temp, ref bits);
						doubleTemp = (reference?.ClockBias ?? IntConstants.GetDouble(3)) * IntConstants.GetDouble(374);
						bits = writer.AdvanceSlice(IntConstants.Get(32));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
						temp = lastMinuteTime.GlonassFourYearPeriodNumber(LeapSeconds);
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref temp, ref bits);
						doubleTemp = (reference == null ? IntConstants.GetDouble(3) : reference.ClockDrift) * IntConstants.GetDouble(389);
						bits = writer.AdvanceSlice(IntConstants.Get(50));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = auxiliaryOperationInformation;

						FinishWriter(writer.Window, stream);
					}
					break;

				case 5:
				case 7:
				case 9:
				case 11:
					{
						int AlmanacNAIndex = (currentWord - IntConstants.Get(1)) * IntConstants.Get(19) + (currentNavWord - IntConstants.Get(16)) / IntConstants.Get(10) + IntConstants.Get(1);

						KeplerSatellite3 SmallAlmanac = Almanac.GetSmallAlmanac(AlmanacNAIndex - IntConstants.Get(1), lastMinuteTime, LeapSeconds) as KeplerSatellite3;
						if (SmallAlmanac == null)
						{
							SmallAlmanac = new KeplerSatellite3();
							SmallAlmanac.Id = AlmanacNAIndex;
							SmallAlmanac.IsTracked = IntConstants.Get(2) != 0;
						}

						writer.Reserve();
						// STRING 6,8,10,12
						temp = currentNavWord;
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);
						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = (byte)((SmallAlmanac.IsTracked ? 1 : 0) > IntConstants.Get(2) ? 1 : 0);
						wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
						if (SmallAlmanac.IsEnabled2)
						{
							bits = writer.Slice;
							bits[IntConstants.Get(1)] = (byte)IntConstants.Get(1);
						}

						temp = AlmanacNAIndex;
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref temp, ref bits);

						doubleTemp = SmallAlmanac.ClockDriftRate * IntConstants.GetDouble(429);
						bits = writer.AdvanceSlice(IntConstants.Get(7));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						doubleTemp = SmallAlmanac.NodeLongitude * AngleScale * IntConstants.GetDouble(386);
						bits = writer.AdvanceSlice(IntConstants.Get(49));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						doubleTemp = SmallAlmanac.ArgumentBase * AngleScale * IntConstants.GetDouble(386);
						bits = writer.AdvanceSlice(IntConstants.Get(46));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						doubleTemp = SmallAlmanac.Eccentricity * IntConstants.GetDouble(386);
						bits = writer.AdvanceSlice(IntConstants.Get(43));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						FinishWriter(writer.Window, stream);
					}
					break;

				case 6:
				case 8:
				case 10:
				case 12:
					{
						int AlmanacNAIndex = (currentWord - IntConstants.Get(1)) * IntConstants.Get(19) + (currentNavWord - IntConstants.Get(37)) / IntConstants.Get(10) + IntConstants.Get(1);

						KeplerSatellite3 SmallAlmanac = Almanac.GetSmallAlmanac(AlmanacNAIndex - IntConstants.Get(1), lastMinuteTime, LeapSeconds) as KeplerSatellite3;
						if (SmallAlmanac == null)
						{
							SmallAlmanac = new KeplerSatellite3();
							SmallAlmanac.Id = AlmanacNAIndex;
							SmallAlmanac.IsTracked = IntConstants.Get(2) != 0;
						}

						writer.Reserve();
						// STRING 7,9,11,13
						temp = currentNavWord;
						bits = writer.AdvanceSlice(IntConstants.Get(8));
						Code.Dec2BinSgn(ref temp, ref bits);

						doubleTemp = SmallAlmanac.Inclination * AngleScale * IntConstants.GetDouble(409);
						bits = writer.AdvanceSlice(IntConstants.Get(44));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						double ascendingNodeTime = !SmallAlmanac.IsTracked ? IntConstants.GetDouble(3) : (double)SmallAlmanac.ReferenceTime.GlonassSecondOfDayDouble(LeapSeconds);
						doubleTemp = ascendingNodeTime * IntConstants.GetDouble(411);
						bits = writer.AdvanceSlice(IntConstants.Get(49));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						doubleTemp = SmallAlmanac.PeriodAdjustment * IntConstants.GetDouble(396);
						bits = writer.AdvanceSlice(IntConstants.Get(50));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						doubleTemp = SmallAlmanac.PeriodRate * IntConstants.GetDouble(408);
						bits = writer.AdvanceSlice(IntConstants.Get(37));
						Code.Dec2BinSgn(ref doubleTemp, ref bits);

						temp = SmallAlmanac.Week < IntConstants.Get(2) ? IntConstants.Get(32) + SmallAlmanac.Week : SmallAlmanac.Week;
						bits = writer.AdvanceSlice(IntConstants.Get(19));
						Code.Dec2BinSgn(ref temp, ref bits);

						bits = writer.AdvanceSlice(IntConstants.Get(1));
						bits[IntConstants.Get(2)] = auxiliaryOperationInformation;

						FinishWriter(writer.Window, stream);
					}
					break;

				case 13:
					{
						// STRING 14
						int frameOffset = currentWord - IntConstants.Get(1);
						if (frameOffset >= 0 && frameOffset <= IntConstants.Get(15))
						{
							int AlmanacNAIndex = (currentWord - IntConstants.Get(1)) * IntConstants.Get(19) + (currentNavWord - IntConstants.Get(16)) / IntConstants.Get(10) + IntConstants.Get(1);

							KeplerSatellite3 SmallAlmanac = Almanac.GetSmallAlmanac(AlmanacNAIndex - IntConstants.Get(1), lastMinuteTime, LeapSeconds) as KeplerSatellite3;
							if (SmallAlmanac == null)
							{
								SmallAlmanac = new KeplerSatellite3();
								SmallAlmanac.Id = AlmanacNAIndex;
								SmallAlmanac.IsTracked = IntConstants.Get(2) != 0;
							}

							writer.Reserve();

							temp = currentNavWord;
							bits = writer.AdvanceSlice(IntConstants.Get(8));
							Code.Dec2BinSgn(ref temp, ref bits);
							bits = writer.AdvanceSlice(IntConstants.Get(1));
							bits[IntConstants.Get(2)] = (byte)((SmallAlmanac.IsTracked ? 1 : 0) > IntConstants.Get(2) ? 1 : 0);
							wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(10)).CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
							if (SmallAlmanac.IsEnabled2)
							{
								bits = writer.Slice;
								bits[IntConstants.Get(1)] = (byte)IntConstants.Get(1);
							}

							temp = AlmanacNAIndex;
							bits = writer.AdvanceSlice(IntConstants.Get(19));
							Code.Dec2BinSgn(ref temp, ref bits);

							doubleTemp = SmallAlmanac.ClockDriftRate * IntConstants.GetDouble(429);
							bits = writer.AdvanceSlice(IntConstants.Get(7));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = SmallAlmanac.NodeLongitude * AngleScale * IntConstants.GetDouble(386);
							bits = writer.AdvanceSlice(IntConstants.Get(49));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = SmallAlmanac.ArgumentBase * AngleScale * IntConstants.GetDouble(386);
							bits = writer.AdvanceSlice(IntConstants.Get(46));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = SmallAlmanac.Eccentricity * IntConstants.GetDouble(386);
							bits = writer.AdvanceSlice(IntConstants.Get(43));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							FinishWriter(writer.Window, stream);
						}
						else if (currentWord == IntConstants.Get(19))
						{
							writer.Reserve();

							temp = currentNavWord;
							bits = writer.AdvanceSlice(IntConstants.Get(8));
							Code.Dec2BinSgn(ref temp, ref bits);

							doubleTemp = IntConstants.GetDouble(3) * IntConstants.GetDouble(430);
							bits = writer.AdvanceSlice(IntConstants.Get(39));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = IntConstants.GetDouble(3) * IntConstants.GetDouble(407);
							bits = writer.AdvanceSlice(IntConstants.Get(7));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							byte[] leapCode = GetHeaderIndex(lastMinuteTime);
							leapCode.CopyTo(writer.AdvanceSlice(IntConstants.Get(10)));
							wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(282)).CopyTo(writer.AdvanceSlice(IntConstants.Get(282)));

							FinishWriter(writer.Window, stream);
						}
					}
					break;

				case 14:
					{
						// STRING 15
						GnssTime currentNavigationPageTime = lastMinuteTime + GnssTimeSpan.FromSeconds((currentNavWord - IntConstants.Get(1)) % IntConstants.Get(43) * IntConstants.Get(10));

						LeapSecond futureLeapSecond = LeapSeconds.GetLeapSecondAfter(currentNavigationPageTime.UtcTime(LeapSeconds));
						bool offsetInPage = currentNavigationPageTime.UtcTime(LeapSeconds) == futureLeapSecond.Date - TimeSpan.FromSeconds(IntConstants.GetDouble(26));

						int frameOffset = currentWord - IntConstants.Get(1);
						if (frameOffset >= 0 && frameOffset <= IntConstants.Get(15))
						{
							int AlmanacNAIndex = (currentWord - IntConstants.Get(1)) * IntConstants.Get(19) + (currentNavWord - IntConstants.Get(37)) / IntConstants.Get(10) + IntConstants.Get(1);

							KeplerSatellite3 SmallAlmanac = Almanac.GetSmallAlmanac(AlmanacNAIndex - IntConstants.Get(1), lastMinuteTime, LeapSeconds) as KeplerSatellite3;
							if (SmallAlmanac == null)
							{
								SmallAlmanac = new KeplerSatellite3();
								SmallAlmanac.Id = AlmanacNAIndex;
								SmallAlmanac.IsTracked = IntConstants.Get(2) != 0;
							}

							if (offsetInPage)
							{
								writer.StartRegion(IntConstants.Get(80) + futureLeapSecond.Value * IntConstants.Get(11), IntConstants.Get(281));
							}
							else
							{
								writer.Reserve();
							}

							temp = currentNavWord;
							bits = writer.AdvanceSlice(IntConstants.Get(8));
							Code.Dec2BinSgn(ref temp, ref bits);

							doubleTemp = SmallAlmanac.Inclination * AngleScale * IntConstants.GetDouble(409);
							bits = writer.AdvanceSlice(IntConstants.Get(44));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							double ascendingNodeTime = !SmallAlmanac.IsTracked ? IntConstants.GetDouble(3) : (double)SmallAlmanac.ReferenceTime.GlonassSecondOfDayDouble(LeapSeconds);
							doubleTemp = ascendingNodeTime * IntConstants.GetDouble(411);
							bits = writer.AdvanceSlice(IntConstants.Get(49));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = SmallAlmanac.PeriodAdjustment * IntConstants.GetDouble(396);
							bits = writer.AdvanceSlice(IntConstants.Get(50));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							doubleTemp = SmallAlmanac.PeriodRate * IntConstants.GetDouble(408);
							bits = writer.AdvanceSlice(IntConstants.Get(37));
							Code.Dec2BinSgn(ref doubleTemp, ref bits);

							temp = SmallAlmanac.Week < IntConstants.Get(2) ? IntConstants.Get(32) + SmallAlmanac.Week : SmallAlmanac.Week;
							bits = writer.AdvanceSlice(IntConstants.Get(19));
							Code.Dec2BinSgn(ref temp, ref bits);

							bits = writer.AdvanceSlice(IntConstants.Get(1));
							bits[IntConstants.Get(2)] = auxiliaryOperationInformation;

							FinishWriter(writer.Window, stream);
						}
						else if (currentWord == IntConstants.Get(19))
						{
							if (offsetInPage)
							{
								writer.StartRegion(IntConstants.Get(80) + futureLeapSecond.Value * IntConstants.Get(11), IntConstants.Get(281));
							}
							else
							{
								writer.Reserve();
							}

							temp = currentNavWord;
							bits = writer.AdvanceSlice(IntConstants.Get(8));
							Code.Dec2BinSgn(ref temp, ref bits);
							wordNonDataInformation.Slice(IntConstants.Get(2), IntConstants.Get(177)).CopyTo(writer.AdvanceSlice(IntConstants.Get(177)));

							bits = writer.AdvanceSlice(IntConstants.Get(1));
							bits[IntConstants.Get(2)] = auxiliaryOperationInformation;

							FinishWriter(writer.Window, stream);
						}
					}
					break;
			}

			currentNavWord += IntConstants.Get(1);
			if (currentNavWord > IntConstants.Get(43))
			{
				currentNavWord = IntConstants.Get(1);
				currentWord += IntConstants.Get(1);
				if (currentWord > IntConstants.Get(19))
				{
					currentWord = IntConstants.Get(1);
					currentMinute += IntConstants.Get(1);
				}
				lastMinuteTime += FrameDuration;
			}
		}

		int startOfMessage = (int)(timeFromLastMinute / SampleInterval);
		int endOfMessage = (int)(timeFromLastMinuteToEnd / SampleInterval);

		return writer.Memory.Slice(startOfMessage, endOfMessage - startOfMessage);
	}

	private byte[] GetHeaderIndex(in GnssTime time)
	{
		LeapSecond leapSecond = LeapSeconds.GetLeapSecondAfter(time.UtcTime(LeapSeconds));
		double timeToLs = (leapSecond.Date - time.UtcTime(LeapSeconds)).TotalDays;

		if (timeToLs > IntConstants.GetDouble(3))
		{
			if (leapSecond.Date.Month == IntConstants.Get(1) && timeToLs <= IntConstants.GetDouble(431) || leapSecond.Date.Month == IntConstants.Get(37) && timeToLs <= IntConstants.GetDouble(432))
			{
				if (timeToLs <= IntConstants.GetDouble(433))
				{
					if (leapSecond.Value > IntConstants.Get(2))
						return FiveBits;
					else
						return FiveBitsNeg30;
				}
				else
					return FiveBitsNeg;
			}
		}

		return EightBits;
	}

	private static int DoubleToSignMag(in double input)
	{
		if (input <= IntConstants.GetDouble(9))
			return IntConstants.Get(2);
		if (input <= IntConstants.GetDouble(26))
			return IntConstants.Get(1);
		if (input <= IntConstants.GetDouble(201))
			return IntConstants.Get(10);
		if (input <= IntConstants.GetDouble(96))
			return IntConstants.Get(15);
		if (input <= IntConstants.GetDouble(29))
			return IntConstants.Get(8);
		if (input <= IntConstants.GetDouble(142))
			return IntConstants.Get(19);
		if (input <= IntConstants.GetDouble(23))
			return IntConstants.Get(16);
		if (input <= IntConstants.GetDouble(434))
			return IntConstants.Get(37);
		if (input <= IntConstants.GetDouble(435))
			return IntConstants.Get(38);
		if (input <= IntConstants.GetDouble(379))
			return IntConstants.Get(18);
		if (input <= IntConstants.GetDouble(411))
			return IntConstants.Get(7);
		if (input <= IntConstants.GetDouble(436))
			return IntConstants.Get(39);
		if (input <= IntConstants.GetDouble(437))
			return IntConstants.Get(40);
		if (input <= IntConstants.GetDouble(402))
			return IntConstants.Get(41);
		if (input <= IntConstants.GetDouble(396))
			return IntConstants.Get(42);
		return IntConstants.Get(43);
	}

	private static byte[] GetHeaderIndex(in int input)
	{
		if (input == IntConstants.Get(58))
			return FiveBits;
		if (input == IntConstants.Get(220))
			return FiveBitsNeg;
		if (input == IntConstants.Get(222))
			return FiveBitsNeg30;
		return EightBits;
	}

	private static void FinishWriter(in Span<byte> writer, in Span<byte> stream)
	{
		stream[IntConstants.Get(2)] = (byte)IntConstants.Get(2);
		Span<byte> source = writer;
		source.Slice(IntConstants.Get(2), IntConstants.Get(281)).CopyTo(stream.Slice(IntConstants.Get(1), IntConstants.Get(281)));

		ReadOnlySpan<byte> data = stream.Slice(IntConstants.Get(1), IntConstants.Get(281));
		Span<byte> checkBits = stream.Slice(IntConstants.Get(175), IntConstants.Get(38));
		HammingCoding.GetCheckBits(ref data, ref checkBits);
		data = stream.Slice(IntConstants.Get(2), IntConstants.Get(178));
		Span<byte> output = writer;
		RelativeBiBinaryCoding.Encode(ref data, ref output);

		byte[] sync = TimeMark;
		int strLength = output.Length;
		int syncStart = strLength - IntConstants.Get(58);
		sync.CopyTo(output.Slice(syncStart, strLength - syncStart));
	}
}
