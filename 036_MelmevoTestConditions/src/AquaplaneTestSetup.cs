namespace Melmevo.TestConditions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Melmevo.DataSource;

    /// <summary>
    /// An aquaplane test setup.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.MultiPartTestSetup" />
    public class AquaplaneTestSetup : MultiPartTestSetup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AquaplaneTestSetup" /> class.
        /// </summary>
        /// <param name="startOfValidation">The start of validation.</param>
        /// <param name="startOfWaterBath">The start of water bath.</param>
        /// <param name="endOfWaterBath">The end of water bath.</param>
        /// <param name="endOrCondition">The end or condition.</param>
        /// <param name="gateWidthMetres">The gate width metres.</param>
        /// <param name="offsetFromStartOfBath">The offset from start of bath.</param>
        /// <param name="offsetFromEndOfBath">The offset from end of bath.</param>
        /// <param name="validationCondition">The validation condition.</param>
        /// <param name="validationLineConditions">The validation line conditions.</param>
        /// <param name="testValidationCondition">The test validation condition.</param>
        /// <param name="testLineConditions">The test line conditions.</param>
        /// <param name="requiredChannels">The required channels.</param>
        /// <param name="correctedDistanceSettings">The correct distance settings.</param>
        /// <param name="centrelineDeviationSettings">The centreline deviation settings.</param>
        /// <param name="interpolateValues">If set to <c>true</c>, the distance is corrected and the velocity channel is interpolated when crossing.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="startOfValidation" /> is null or <paramref name="startOfWaterBath" /> is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="offsetFromStartOfBath" /> must be greater than zero OR
        /// <paramref name="offsetFromEndOfBath" /> must be greater than zero.
        /// </exception>
        public AquaplaneTestSetup(SplitPoint startOfValidation, SplitPoint startOfWaterBath, SplitPoint endOfWaterBath, Condition endOrCondition, double gateWidthMetres, double offsetFromStartOfBath, double offsetFromEndOfBath, Condition validationCondition, Condition validationLineConditions, Condition testValidationCondition, Condition testLineConditions, Collection<MelmevoChannel> requiredChannels, ICorrectedDistanceSettings correctedDistanceSettings, ICentrelineDeviationSettings centrelineDeviationSettings, bool interpolateValues = true)
        {
            #region Validation
            if (startOfValidation == null)
            {
                throw new ArgumentNullException("startOfValidation");
            }

            if (startOfWaterBath == null)
            {
                throw new ArgumentNullException("startOfWaterBath");
            }

            // The end of the bath may be omitted only when an alternative end condition is
            // supplied.
            if (endOfWaterBath == null && endOrCondition == null)
            {
                throw new ArgumentNullException("endOfWaterBath");
            }

            if (validationCondition == null)
            {
                throw new ArgumentNullException("validationCondition");
            }

            // Zero is accepted for both offsets and means that no offset is applied.
            if (offsetFromStartOfBath < 0)
            {
                throw new ArgumentOutOfRangeException("offsetFromStartOfBath", "Value must be positive.");
            }

            if (offsetFromEndOfBath < 0)
            {
                throw new ArgumentOutOfRangeException("offsetFromEndOfBath", "Value must be positive.");
            }
            #endregion

            var testSetup = new List<TestSetup>(2);
            // Part one is validation: it starts at startOfValidation and ends at the start of the
            // water bath.
            testSetup.Add(new TestSetup(new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(startOfValidation.Type, gateWidthMetres, new List<SplitPoint> { startOfValidation }, interpolateValues) }), new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(startOfWaterBath.Type, gateWidthMetres, new List<SplitPoint> { startOfWaterBath }, interpolateValues) }), new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(startOfValidation.Type, gateWidthMetres, new List<SplitPoint> { startOfValidation }, interpolateValues) }), validationLineConditions, null, null, validationCondition, false, requiredChannels, correctedDistanceSettings, centrelineDeviationSettings, true, false));

            Condition testEndCondition = null;

            if (endOfWaterBath != null)
            {
                // The end gate uses the type of endOfWaterBath.
                testEndCondition = new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(endOfWaterBath.Type, gateWidthMetres, new List<SplitPoint> { endOfWaterBath }, interpolateValues) });
            }

            if (testEndCondition != null)
            {
                if (endOrCondition != null)
                {
                    // When both are given, either the end gate or endOrCondition ends the test,
                    // because they sit in the same OR.
                    testEndCondition.TestConditions.Add(endOrCondition);
                }
            }
            else
            {
                testEndCondition = endOrCondition;
            }

            // Part two is the test itself, from the start of the bath to testEndCondition; its
            // offsets are set just below on index 1.
            testSetup.Add(new TestSetup(new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(startOfWaterBath.Type, gateWidthMetres, new List<SplitPoint> { startOfWaterBath }, interpolateValues) }), testEndCondition, new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(startOfValidation.Type, gateWidthMetres, new List<SplitPoint> { startOfValidation }, interpolateValues) }), testLineConditions, null, null, testValidationCondition, false, requiredChannels, correctedDistanceSettings, centrelineDeviationSettings, true, false));

            if (offsetFromStartOfBath > 0)
            {
                testSetup[1].DistanceFromStartConditionToStartOfTest = offsetFromStartOfBath;
            }

            if (offsetFromEndOfBath > 0)
            {
                testSetup[1].DistanceFromEndConditionToEndOfTest = offsetFromEndOfBath;
            }

            this.Initialize(testSetup);
        }
    }
}
