using System;
using Xunit;
namespace Stokes.Tests
{
    public class CalcTests
    {
        // Water, D 0.1 m, L 100 m, n/D 0.001, V 1 m/s: Shifrinson lambda 0.11*0.001^0.25 = 0.0195611,
        // loss = lambda L/D rho V^2/2 = 9780.54 Pa; no flow, no loss.
        [Theory]
        [InlineData(Math.PI / 400, 9780.54)]
        [InlineData(0, 0)]
        public void LiquidLossIsDarcyWeisbach(double Q, double expected)
        {
            Assert.Equal(expected, Calc.PressureLossL(100000, 100, 0.1, Q, 1000, 1e-6, 0.0001, 2), 2);
        }

        // Natural gas, V0 10 m/s over 1 km: 201325 - sqrt(201325^2 - lambda L/D rho V0^2 p0) = 3626.04 Pa;
        // over 1000 km nothing is left, so the loss takes p1 = 0 down to vacuum.
        [Theory]
        [InlineData(100000, 1000, 3626.04)]
        [InlineData(0, 1e6, 101325)]
        public void GasLossIsIsothermal(double p1, double L, double expected)
        {
            Assert.Equal(expected, Calc.PressureLossL(p1, L, 0.1, Math.PI / 40, 0.73, 1.43e-5, 0.0001, 2), 2);
        }

        // D 0.1 m, nu 1e-6, n/D 0.001: laminar 64/Re below 2000, else Altshul, Colebrook-White, Shifrinson.
        [Theory]
        [InlineData(1999, 2, 64 / 1999.0)]
        [InlineData(2001, 2, 0.0195611)]
        [InlineData(1e5, 0, 0.02226999)]
        [InlineData(1e5, 1, 0.02217454)]
        [InlineData(1e5, 2, 0.0195611)]
        public void LambdaByRegimeAndEquation(double re, int eq, double expected)
        {
            Assert.Equal(expected, Calc.Lambda(re * Math.PI * 0.1e-6 / 4, 0.1, 1e-6, 0.0001, eq), 6);
        }

        // Rising 10 m: a liquid loses rho g h; a gas its density at pAvg (doubled at 101325 gauge),
        // less the air's 1.293 with eqAir 1, so a light gas gains.
        [Theory]
        [InlineData(1000, 0, 1, 98100)]
        [InlineData(0.73, 101325, 0, 143.226)]
        [InlineData(0.73, 0, 1, -55.230)]
        public void HeightLoss(double density, double pAvg, int eqAir, double expected)
        {
            Assert.Equal(expected, Calc.PressureLossH(0, 10, density, pAvg, eqAir), 3);
            Assert.Equal(-expected, Calc.PressureLossH(10, 0, density, pAvg, eqAir), 3);
        }

        // Gas mean pressure 2/3 (p1 + p2^2/(p1+p2)) in absolute terms; actual gas speed V0 p0/p_abs.
        [Fact]
        public void GasMeanPressureAndSpeed()
        {
            Assert.Equal(55506.91, Calc.AvgPressure(100000, 0, 0.73), 2);
            Assert.Equal(150000, Calc.AvgPressure(100000, 200000, 1000), 6);
            Assert.Equal(5, Calc.Speed(Math.PI / 40, 0.1, 101325, 0.73), 9);
            Assert.Equal(10, Calc.Speed(Math.PI / 40, 0.1, 101325, 1000), 9);
        }

        [Theory]
        [InlineData("un_m3_h", 1 / 3600.0, 1)]
        [InlineData("un_kgf_cm2", 98066.5, 1)]
        [InlineData("un_l_min", 0.001, 60)]
        [InlineData("", 5, 5)]
        [InlineData("un_unknown", 5, 5)]
        public void UnitKeys(string key, double si, double expected)
        {
            Assert.Equal(expected, Calc.fromSI(si, key), 9);
            Assert.Equal(si, Calc.toSI(Calc.fromSI(si, key), key), 12);
        }

        [Theory]
        [InlineData(0.01, 100000, 90000, 1000, 1e-6)]
        [InlineData(0.1, 5000, 2000, 0.73, 1.43e-5)]
        public void MinDiameterIsTheSmallestThatHolds(double Q, double p1, double p2, double density, double viscosity)
        {
            double d = Calc.MinDiameterP(Q, 500, p1, p2, density, viscosity, 0.0001);
            Assert.True(Calc.PressureLossL(p1, 500, d, Q, density, viscosity, 0.0001, 0) <= p1 - p2);
            Assert.True(Calc.PressureLossL(p1, 500, d * 0.95, Q, density, viscosity, 0.0001, 0) > p1 - p2);
        }

        [Fact]
        public void DnormSteps()
        {
            double[] list = { 0.1, 0.2, 0.3 };
            Assert.Equal(0.2, Calc.DnormCeil(0.2, list));
            Assert.Equal(0.3, Calc.DnormUp(0.2, list));
            Assert.Equal(0.1, Calc.DnormDown(0.2, list));
            Assert.Equal(0.3, Calc.DnormCeil(0.5, list));
            Assert.Equal(0.3, Calc.DnormUp(0.3, list));
            Assert.Equal(0.1, Calc.DnormDown(0.1, list));
        }
    }
}
