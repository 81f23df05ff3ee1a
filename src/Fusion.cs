using System;
using System.Collections.Generic;
using System.Linq;

namespace Stokes {
	public class Fusion {

		// Shared static (BalanceAccuracy принимается=1e-6)
		public static double BalanceAccuracy = 0.000001;

        // Общие переменные
		public Node N;
		public double Density;
		public double Viscosity;

        // Цепочки - по трубе в каждой из них
		public Dictionary<int, List<Pipe>> Chains = new Dictionary<int, List<Pipe>>();
		public Dictionary<int, double> ChainPressures = new Dictionary<int, double>();

        // Tracking Debits
        public Dictionary<int, double> DebitCorrections = new Dictionary<int, double>();

        // Индексы цепочек с макс. и мин. начальным давлениями
        protected int lowestChain = -1;
		protected int highestChain = -1;

		// Ошибка - относительная разность между макс. начальным давлением цепочки и мин. начальным
		public double Error = Double.PositiveInfinity;


		// Конструктор
		public Fusion(Node n, double density, double viscosity) {

			N = n;
			Density = density;
			Viscosity = viscosity;

			// Формируем цепочки
			int r = 0;
			foreach (Pipe p in n.Pipes) {
				// Only pipes below this node's level start a chain. Chain keys are numbered from 0
				// in the order of the node's pipes.
				if (p.Level < N.Level) {

					// Цепочка
					List<Pipe> chain = Chain(p);
					Chains.Add(r, chain);

					// Давление
					double chainPressure = ChainPressure(chain);
					ChainPressures.Add(r, chainPressure);

					// Индексы
					if (lowestChain < 0 || chainPressure < ChainPressures[lowestChain]) {
						lowestChain = r;
					}
					if (highestChain < 0 || chainPressure > ChainPressures[highestChain]) {
						highestChain = r;
					}

                    DebitCorrections.Add(r, 0);
					r++;
				}
			}

			// Error is the relative spread, (max − min) / min, of the chains' start pressures.
			Error = (ChainPressures[highestChain] - ChainPressures[lowestChain]) / ChainPressures[lowestChain];
		}

		// Формируем цепочку
		protected List<Pipe> Chain(Pipe endPipe) {

			List<Pipe> chain = new List<Pipe>();

			Pipe p = endPipe;
			Node n = p.Start;
			for (int L = 1; L <= 1000; L++) {
				chain.Add(p);
				// The chain ends where the walk leaves the end pipe's output net, or at a node of
				// type 0 or of type 4 and above.
				if (n.OutputNet != endPipe.OutputNet || n.Type >= (int)Node.NodeType.reductor || n.Type == (int)Node.NodeType.source) {
					break;
				}
				int lowerPipes = 0;
				foreach (Pipe p2 in n.Pipes) {
					if (p2.OutputNet == endPipe.OutputNet && p2.Level < n.Level) {
						p = p2;
						lowerPipes++;
					}
				}
				// More than one lower-level pipe of the same output net at this node means it is a
				// branching point, so the walk stops here.
				if (lowerPipes > 1) {
					break; // это главная труба
				}
				n = p.Start;
			}
			// The walk is limited to 1000 pipes. A chain that reaches the limit is treated as an
			// error and is not truncated.
			if (chain.Count >= 1000) {
				throw new Exception("1000+ pipes in chain!");
			}
			// The pipes were collected walking upstream. Reversing them puts the first pipe at the
			// chain's start, which ChainPressure relies on.
			chain.Reverse();

			return chain;
		}

		// Подсчёт начального давления цепочки труб
		protected double ChainPressure(List<Pipe> pipes, double shiftDebit = 0) {

			if (pipes.Count == 0) {
				return Calc.Pvacuum;
			}
			if (Density <= 0 || Viscosity <= 0) {
				return Calc.Pvacuum;
			}

			// Pressure is propagated pipe by pipe, starting from the output pressure of the first
			// pipe's start node.
			double pressure = pipes.First().Start.OutputPressure;
            double debit = 0;
			foreach (Pipe p in pipes) {
                debit = p.Debit + shiftDebit;

                double pressureLossL = Calc.PressureLossL(pressure, p.LengthEff, p.Diameter, debit, Density, Viscosity, p.Roughness);
                double avgPressure = Calc.AvgPressure(pressure, pressure - pressureLossL, Density);
				double pressureLossH = Calc.PressureLossH(p.Start.Altitude, p.End.Altitude, Density, avgPressure);
				pressure = pressure - pressureLossL - pressureLossH;
				// A splitter's loss is applied only between pipes, not after the last pipe of the
				// chain.
				if (p.End.Type == (int)Node.NodeType.splitter && p != pipes.Last()) {
					pressure = pressure - ((Splitter)p.End).PressureLoss;
				}
			}

			return pressure;
		}

		// Балансировка
		public bool Balance() {

			// При группе труб из одной трубы нет смысла
			if (Chains.Count < 2) return false;

            // Corrections restart from zero on every call, while ChainPressures keep the values
            // left by earlier calls.
            DebitCorrections.Clear();

            // Переменные для расчёта

            double minPressure = Calc.Pvacuum;
			double maxPressure = Calc.Pvacuum;
			double avg0 = 0;                      // Среднее начальное давление
			double absDebit = 0;                  // Полный расход всех раздаточных труб
            Dictionary<int, double> denominators = new Dictionary<int, double>();

            // Расход - подсчёт
            foreach (KeyValuePair<int, List<Pipe>> chain in Chains) {
				absDebit += Math.Abs(chain.Value.First().Debit);
                DebitCorrections[chain.Key] = 0;

                // Максимальное и минимальное давление
                if (minPressure <= Calc.Pvacuum || minPressure > ChainPressures[chain.Key]) {
					minPressure = ChainPressures[chain.Key];
				}
				if (maxPressure <= Calc.Pvacuum || maxPressure < ChainPressures[chain.Key]) {
					maxPressure = ChainPressures[chain.Key];
				}

                // Run Time Log
                App.Log.AddLn("chPress [" + chain.Value.First().IdT + "]:" + ChainPressures[chain.Key].ToString());
                // The target for all chains is the plain mean of their start pressures.
                avg0 += ChainPressures[chain.Key] / Chains.Count;

                // Знаменатели
                denominators.Add(chain.Key, 0);
				foreach (Pipe p in chain.Value) {
					// Initial resistance of the chain is the sum of pressure loss per unit of
					// debit over its pipes.
					denominators[chain.Key] += p.PressureLoss / p.Debit;
				}
			}

            // With no flow, or with all chain pressures already equal, there is nothing to
            // redistribute.
            if (absDebit == 0 || minPressure == maxPressure) {
                App.Log.AddLn("Выход: absDebit == 0 || minPressure == maxPressure");
                return false;
			}

            App.Log.AddLn("avg0 = " + avg0.ToString());


            // Итерации
			Dictionary<int, double> absoluteDeltaDebits = new Dictionary<int, double>();

            for (int i = 1; i <= 100; i++) {
                App.Log.AddLn("iter. " + i.ToString() + ":");
                // Нет разбалансировки
                if (minPressure <= Calc.Pvacuum && maxPressure <= Calc.Pvacuum) {
                    App.Log.AddLn("Стоп: minPressure <= Calc.Pvacuum && maxPressure <= Calc.Pvacuum");
                    return false;
                }

                // Calculating debit changes
				foreach (KeyValuePair<int, List<Pipe>> chain in Chains) {

					// Вычисляем изменение расхода в линиях с учётом сопротивления каждой
                    absoluteDeltaDebits[chain.Key] = (ChainPressures[chain.Key] - avg0) / denominators[chain.Key];
					// Caps a negative change so that the first pipe's Debit plus its accumulated
					// correction does not drop below zero.
					if (absoluteDeltaDebits[chain.Key] < 0 && Math.Abs(absoluteDeltaDebits[chain.Key]) > chain.Value.First().Debit + DebitCorrections[chain.Key]) {
						absoluteDeltaDebits[chain.Key] = -(chain.Value.First().Debit + DebitCorrections[chain.Key]);   // ИЗМЕНЕНИЯ + СТАРЫЙ_ДЕБИТ в ТРУБЕ НЕ<  0
                    }
				} // foreach (KeyValuePair<int, List<Pipe>> chain in Chains)


                // Compensating dQ to make SUM(dQ) == 0

				double dQSumDonors = 0, dQSumAcceptors = 0;
				foreach (KeyValuePair<int, double> pair in absoluteDeltaDebits) {
					if (pair.Value < 0) {           
						dQSumDonors -= pair.Value;  
					} else {
						dQSumAcceptors += pair.Value;
					}
				}

				// Balancing needs both a chain to give flow and a chain to take it. If either side
				// is zero, stop and keep the current spread as Error.
				if (dQSumAcceptors == 0 || dQSumDonors == 0) {
					Error = (maxPressure - minPressure) / minPressure;
                    App.Log.AddLn("Стоп: dQSumAcceptors == 0 (" + dQSumAcceptors.ToString() + ") || dQSumDonors == 0 (" + dQSumDonors.ToString() + ")");
                    return false;
				} else {

                    // Сбалансируем расход сбросами в pipes с dQ > 0 и подачами в pipes с dQ < 0:
                    double summDelta = dQSumAcceptors < dQSumDonors ? (dQSumAcceptors + dQSumDonors) / 2 : dQSumDonors;
					foreach (KeyValuePair<int, List<Pipe>> chain in Chains) {
						if (absoluteDeltaDebits[chain.Key] < 0) {
							absoluteDeltaDebits[chain.Key] = absoluteDeltaDebits[chain.Key] * summDelta / dQSumDonors;
						} else {
							absoluteDeltaDebits[chain.Key] = absoluteDeltaDebits[chain.Key] * summDelta / dQSumAcceptors;
						}
					}

					// Calculating chain Pressures
					minPressure = Calc.Pvacuum;
					maxPressure = Calc.Pvacuum;
					avg0 = 0;
					// Физ. Смысл: изменение расхода приводит к изменению перепадов давления в трубах, из-за чего давления в их цепочках меняются непредсказуемо
					foreach (KeyValuePair<int, List<Pipe>> chain in Chains) {
						// ChainPressure always starts from each pipe's own Debit. The shift must
						// therefore carry the whole accumulated correction plus this step's
						// change, not this step's change alone.
						double p = ChainPressure(chain.Value, DebitCorrections[chain.Key] + absoluteDeltaDebits[chain.Key]);

						// Flows and slopes are multiplied or divided by 3600 for the log only. The
						// stored values keep their original units.
						App.Log.AddLn(chain.Value.Last().IdT + " dQ = " + String.Format("{0:g6}", DebitCorrections[chain.Key] * 3600) + " + " + String.Format("{0:g6}", absoluteDeltaDebits[chain.Key] * 3600) + "; dP4dQ = " + String.Format("{0:g6}", denominators[chain.Key] / 3600) + " -> " + String.Format("{0:g6}", ((ChainPressures[chain.Key] - p) / (3600 * absoluteDeltaDebits[chain.Key]))) + "; P = " + String.Format("{0:g6}", ChainPressures[chain.Key]) + " -> " + String.Format("{0:g6}", p));
						
						DebitCorrections[chain.Key] += absoluteDeltaDebits[chain.Key];
						// The resistance estimate is replaced by a secant slope, the observed
						// pressure change per unit of flow change. Later steps then use the
						// measured response instead of the initial per-pipe sum. A chain whose flow did not
						// change keeps its last slope.
						if (absoluteDeltaDebits[chain.Key] != 0)
							denominators[chain.Key] = (ChainPressures[chain.Key] - p) / absoluteDeltaDebits[chain.Key];
						ChainPressures[chain.Key] = p;

						if (minPressure <= Calc.Pvacuum || minPressure > p) {
							minPressure = p;
						}
						if (maxPressure <= Calc.Pvacuum || maxPressure < p) {
							maxPressure = p;
						}
						avg0 += p / Chains.Count;
					} // foreach (KeyValuePair<int, List<Pipe>> chain in Chains)

					Error = (maxPressure - minPressure) / minPressure;
					// Requires at least 8 iterations even when the spread is already within
					// BalanceAccuracy.
					if (Error < BalanceAccuracy && i >= 8) {
						App.Log.AddLn("Стоп: Error < BalanceAccuracy && i >= 8");
						break;
					}
				} // else - не нулевая ошибка

			} // iteration

			foreach (KeyValuePair<int, List<Pipe>> chain in Chains) {
				App.Log.AddLn(chain.Value.Last().IdT + ": dQ=" + DebitCorrections[chain.Key].ToString() + "  chP=" + ChainPressures[chain.Key].ToString());
			}

			App.Log.AddLn("Fusion " + N.IdT + ": err=" + Error.ToString() + "; min=" + minPressure.ToString() + "; max=" + maxPressure.ToString());
			return true;
		}
    }
}
