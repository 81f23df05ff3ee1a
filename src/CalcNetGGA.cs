/*
 * Computes flows and pressures in a pipe network for the pipes whose NetOut equals Id. Recalc
 * first analyses the structure: InitLevels sets node and pipe levels outward from the sources and
 * points pipes away from them, and FillEnds finds the end nodes. FillCore builds the core graph
 * from nodes with two or more inflows, InitDebits spreads demands back toward the sources, and
 * FillStat counts loops into Complexity. BalanceDebits then either propagates pressures once, when
 * Complexity is at most zero, or repeats a cycle over a fixed number of iterations: build a linear
 * system over core nodes and pipes, solve it, apply the flows, recompute pressures, fix pipes into
 * sources, then update resistances and pressure errors. The steps share state through the matrix,
 * vector, solve, errs and fullDebit fields, so each one must run after the step that fills what it
 * reads.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stokes {
  //effective algoritm for calculating (double) debits in LOW_PRESSURED NET 
  public class CalcNetGGA : ICloneable {
    /// <summary>
    /// Pipes take part in the level, flow and pressure passes only when their NetOut equals this
    /// value.
    /// </summary>
    public int Id;
    public int Level;

    public List<CalcNode> Nodes = new List<CalcNode>();
    public List<CalcPipe> Pipes = new List<CalcPipe>();
    /// <summary>
    /// Filled by FillCore, and the index_CoreNodes and index_CorePipes values give each item's
    /// position here. Those positions are also the row and column offsets in the matrix.
    /// </summary>
    public List<CalcNode> CoreNodes = new List<CalcNode>();
    public List<CalcPipe> CorePipes = new List<CalcPipe>();
    public List<CalcNode> Sources = new List<CalcNode>();
    public List<CalcNode> Ends = new List<CalcNode>();

    public int[,] A;

    public double Density;
    public double Viscosity;
    public int Eq_Lambda;
    public int Eq_Air;

    public string Log = "";

    /// <summary>
    /// Used only by the stop test in BalanceDebits_old. BalanceMaxIterations caps both balancing
    /// loops.
    /// </summary>
    public static double BalanceAccuracy = 0.001;
    public static int BalanceMaxIterations = 100;

    /// <summary>
    /// Pipes minus nodes plus sources, adjusted for pipes and nodes that got no level. A value of
    /// zero or less makes BalanceDebits treat the net as a tree.
    /// </summary>
    public int Complexity;
    public bool Balanced;
    public int Iterations;
    /// <summary>
    /// The largest relative spread of inflow pressures over the fusion nodes. It is
    /// PositiveInfinity while some inflow pressure is not positive.
    /// </summary>
    public double MaxErr;
    public CalcNode MaxErrNode;
    public double Time;

    public List<CalcObj> UnderPumped = new List<CalcObj>();
    /// <summary>
    /// Relative pressure error for each non-source core node with more than one inflow. CalcErrs
    /// fills it, and CalcMaxErr, MakeMatrix and IsSolveImpossible read it.
    /// </summary>
    Dictionary<CalcNode, double> errs = new Dictionary<CalcNode, double>();
    /// <summary>
    /// Per node, the number of inflowing pipes not yet processed in the current CalcPressures pass,
    /// with the inlet pressures collected so far.
    /// </summary>
    protected Dictionary<CalcNode, int> inputsLeft = new Dictionary<CalcNode, int>();
    protected Dictionary<CalcNode, List<double>> inputPressures = new Dictionary<CalcNode, List<double>>();

    /// <summary>
    /// The system is rebuilt by MakeMatrix or MakeMatrixGGA. solve receives the result of
    /// SolveMatrix, and the Apply methods and checks read it.
    /// </summary>
    private double[,] matrix;
    private double[] vector;
    private double[] solve;
    /// <summary>
    /// Scratch maps used only by IsSolveBad.
    /// </summary>
    Dictionary<CalcNode, int> inputs = new Dictionary<CalcNode, int>();
    Dictionary<CalcNode, bool> newEnds = new Dictionary<CalcNode, bool>();
    /// <summary>
    /// The sum of the positive Qself values of nodes and pipes. It is used as an upper cap on any
    /// single pipe flow.
    /// </summary>
    double fullDebit;
    /// <summary>
    /// Set when a pipe is flipped by ApplySolve, ApplySolveGGA or CorrectDirections.
    /// </summary>
    bool directionsChanged;

    public CalcNetGGA(int id, int level, double density, double viscosity, int eq_Lambda, int eq_Air) {
      this.Id = id;
      this.Level = level;
      this.Density = density;
      this.Viscosity = viscosity;
      this.Eq_Lambda = eq_Lambda;
      this.Eq_Air = eq_Air;
    }

    /// <summary>
    /// Copies nodes and pipes not listed in skip, and drops pipes whose end node is skipped,
    /// because nodeClones would have no entry for it. Pipes go in a second pass after all nodes exist so
    /// that Start and End can be remapped to the copies. Only Nodes, Pipes and Sources are copied;
    /// the core lists, Ends and levels are left empty until Topology is run on the copy.
    /// </summary>
    public object Clone(List<CalcObj> skip) {
      var cNet = new CalcNet(Id, Level, Density, Viscosity, Eq_Lambda, Eq_Air);
      var nodeClones = new Dictionary<CalcNode, CalcNode>();
      var pipeClones = new Dictionary<CalcPipe, CalcPipe>();

      foreach (var n in Nodes) {
        if (!skip.Contains(n)) {
          var newNode = (CalcNode)n.Clone();
          nodeClones.Add(n, newNode);
          cNet.Nodes.Add(newNode);
        }
      }

      foreach (var p in Pipes) {
        if (!skip.Contains(p) && !skip.Contains(p.Start) && !skip.Contains(p.End)) {
          var newPipe = (CalcPipe)p.Clone();
          newPipe.Start = nodeClones[p.Start];
          newPipe.End = nodeClones[p.End];
          pipeClones.Add(p, newPipe);
          cNet.Pipes.Add(newPipe);
        }
      }

      foreach (CalcNode n in Nodes) {
        foreach (CalcPipe p in n.Pipes) {
          if (nodeClones.ContainsKey(n) && pipeClones.ContainsKey(p)) {
            nodeClones[n].Pipes.Add(pipeClones[p]);
          }
        }
      }

      foreach (CalcNode n in Sources) {
        if (nodeClones.ContainsKey(n)) {
          cNet.Sources.Add(nodeClones[n]);
        }
      }

      return cNet;
    }

    /// <summary>
    /// Passing an empty skip list copies every node and pipe.
    /// </summary>
    public object Clone() {
      return Clone(new List<CalcObj>());
    }

    /// <summary>
    /// Runs the structural analysis without balancing. Order matters: FillEnds and FillStat read
    /// the levels from InitLevels, and InitDebits follows the directions InitLevels set.
    /// </summary>
    public void Topology() {
      InitLevels();
      FillEnds();
      FillCore();
      InitDebits();
      FillStat();
    }

    //расчёт расхода в каждом участке сети
    public int Recalc(Action<int> setProgress = null) {
      Log = "";
      var time1 = DateTime.Now.Ticks;

      //анализ структуры сети
      InitLevels();     //определение вершин-колодцев и вершин-узлов
      FillEnds();       //построение списков начальных и конечных вершин
      FillCore();
      InitDebits();     //инициализация участков сети - расчёт расходов первого приближения
      FillStat();

      if (setProgress != null) {
        BalanceDebits(setProgress);
      } else {
        BalanceDebits();
      }

      var time3 = DateTime.Now.Ticks;
      // Ticks are 100 ns units, so dividing by 10000 gives whole milliseconds.
      Time = (time3 - time1) / 10000;

      App.Log.AddLn("Сеть "+Id +", complexity="+Complexity+"\n    Iter=" + Iterations + "   MaxErr=" + MaxErr * 100 + "% " +
                      (MaxErrNode != null ? "(n#" + MaxErrNode.Orig + ")" : "") + "   Time=" + Time + " ms");


      // For each splitter node, sumAll is outflow minus inflow and delta is the node Q minus
      // outflow. Example: outflows 3 and 2, inflow 5 and Q 5 give 0 and 0, so nothing is logged.
      for (int i=0; i<Nodes.Count; i++) {
        var n = Nodes[i];
        if (n.Type==(int)Node.NodeType.splitter) {
          double sumOut = 0, sumAll = 0, delta = n.Q;
          foreach (var p in n.Pipes) {
            {
              sumOut += p.Q*(p.Start==n?1:0);
              sumAll += p.Q*(p.Start==n?1:-1);
              delta -= p.Q* (p.Start == n ? 1 : 0);
            }
          }
          if (Math.Abs(sumAll)>1e-5 || Math.Abs(delta)>1e-5) {
            // Orig is used as the key into the scheme's node collection to get the display id.
            var n2 = MainWindow.context.Scheme.Nodes[n.Orig];
            App.Log.AddLn("    ошибка?    n"+n2.IdT+": sumAll="+sumAll+", sumOut="+sumOut+
                          ", delta="+delta+", Orig="+n.Orig);
          }
        }
      }

      return Iterations;
    }

    //инициализация уровней сети
    //Глубина-колодец - уровень 0
    protected void InitLevels() {
      //сброс уровней
      for (int i=0; i<Pipes.Count; i++) {
        // index_Pipes and index_Nodes store each item's position in Pipes and Nodes. Level -1
        // marks it as not reached yet.
        var p = Pipes[i];
        p.Level = -1;
        p.index_Pipes = i;
      }
      for (int i = 0; i < Nodes.Count; i++) {
        var n = Nodes[i];
        n.Level = -1;
        n.index_Nodes = i;
      }
      // Sources with negative NetLevel are skipped. Only nodes of type source get level 0 here,
      // but RInitLevels treats every member of Sources as level 0.
      foreach (var st in Sources) {
        if (st.NetLevel >= 0) {
          if (st.Type==(int)Node.NodeType.source) {
            st.Level = 0;
          }
          RInitLevels(st);
        }
      }

      //корректировка направлений
      foreach (var p in Pipes) {
        // Flipping any pipe whose start level is higher than its end level makes reached pipes run
        // from lower levels to higher ones. InitDebits and FillCore rely on that direction.
        if (p.Start.Level > p.End.Level) {
          p.ChangeDirection();
        }
      }
    }

    //расчёт уровней рекурсивно - для каждого ребра и вершины  
    //уровень = макс.глубина + 1
    protected void RInitLevels(CalcNode n) {
      // Visits depth first and lowers a level whenever a shorter hop count is found. Levels only
      // decrease, so the recursion ends. Example: S-A-B gives B level 2, and a later pipe S-B
      // resets B to 1 and walks on from B again.
      int level = Sources.Contains(n) ? 0 : n.Level;
      foreach (var p in n.Pipes) {
        if (p.NetOut == Id) {
          // A pipe takes the level of the node it was reached from, so a node's outgoing pipes
          // carry the node's own level.
          if (p.Level >= level || p.Level==-1) {
            p.Level = level;
            var n2 = p.Start == n ? p.End : p.Start;
            if (n2.Level > level + 1 || n2.Level==-1) {
              n2.Level = level + 1;
              RInitLevels(n2);
            }
          }
        }
      }
    }

    //определение концевых узлов
    protected void FillEnds() {
      // A node is an end when none of its pipes has a level at or above the node's level. That is,
      // it has no outgoing pipes, only pipes from lower levels.
      Ends.Clear();
      foreach (var n in Nodes) {
        int subs = 0;
        foreach (var p in n.Pipes) {
          if (p.Level >= n.Level) {
            subs++;
          }
        }
        if (subs==0) {
          Ends.Add(n);
        }
      }
    }

    //определение цепного графа
    protected void FillCore() {
      CoreNodes.Clear();
      CorePipes.Clear();

      //находим все вершины слияний
      var fusions = new List<CalcNode>();
      // A fusion node has at least two inflowing pipes of this net (see IsFusion).
      foreach (var n in Nodes) {
        if (IsFusion(n)) {
          fusions.Add(n);
        }
      }

      //снимаем все признаки цепного графа
      foreach (var n in Nodes) {
        n.index_CoreNodes = -1;
      }
      foreach (var p in Pipes) {
        p.index_CorePipes = -1;
      }

      //методом ветвей и рёбер с вершин слияния идем к источнику, отмечаем
      //из цепного графа
      var nextBranches = new List<CalcNode>();
      // Each round adds the current frontier as core nodes, adds all their inflowing pipes as core
      // pipes, and queues those pipes' start nodes as the next frontier. This marks everything
      // upstream of a fusion node back to the sources. The round count is bounded by the number of
      // nodes.
      for (int i=0; i<Nodes.Count; i++) {
        if (fusions.Count<=0) {
          break;
        }
        foreach (var n in fusions) {
          // A node reached through several paths is added only once, so each of its inflowing
          // pipes also enters CorePipes only once.
          if (n.index_CoreNodes < 0) {
            n.index_CoreNodes = CoreNodes.Count;
            CoreNodes.Add(n);
            foreach (var p in n.Pipes) {
              if (p.End == n && p.NetOut==Id) {
                p.index_CorePipes = CorePipes.Count;
                CorePipes.Add(p);
                if (p.Start.index_CoreNodes<0) {
                  nextBranches.Add(p.Start);
                }
              }
            }
          }
        }

        fusions.Clear();
        foreach (var n in nextBranches) {
          fusions.Add(n);
        }
        nextBranches.Clear();
      }
    }

    //инициализация ребер дерева расчёта - распределение расходов равномерно по всем ветвям сети
    protected void InitDebits() {
      //сброс расходов
      foreach (var p in Pipes) {
        p.Q = 0;
      }
      foreach (var n in Nodes) {
        n.Q = 0;
      }

      // Each demand is pushed upstream from its node by RInitDebits.
      foreach (var n2 in Nodes) {
        if (n2.Qself != 0) {
          n2.Q += n2.Qself;
          RInitDebits(n2, n2.Q);
        }
      }
      // A pipe's own demand counts half on the pipe itself and in full at its start node, and from
      // there it is spread upstream. Example: Qself 10 gives pipe Q 5 and adds 10 to Start.Q.
      foreach (var p2 in Pipes) {
        if (p2.Qself != 0) {
          p2.Q += p2.Qself / 2;
          p2.Start.Q += p2.Qself;
          RInitDebits(p2.Start, p2.Qself);
        }
      }
    }

    //распределение расходов в вершине
    protected void RInitDebits(CalcNode n, double Q) {
      // Stops at sources. Otherwise Q is split evenly over the inflowing pipes of this net, and
      // each share is added to the pipe and its start node and then pushed further up. Example: Q
      // 6 with three inflows gives 2 to each.
      if (Sources.Contains(n)) {
        return;
      }
      var pipes = new List<CalcPipe>();
      foreach (var p in n.Pipes) {
        if (p.NetOut == Id && n != p.Start) {
          pipes.Add(p);
        }
      }
      // With no inflowing pipes the loop below does not run, so this quotient is never used.
      double parts = Q / pipes.Count;
      foreach (var p in pipes) {
        p.Q += parts;
        p.Start.Q += parts;
        RInitDebits(p.Start, parts);
      }
    }

    //статистика пересчента сети
    protected void FillStat() {
      int noLevelPipes = 0;
      foreach (var p in Pipes) {
        if (p.Level < 0) {
          noLevelPipes++;
        }
      }
      int noLevel = 0;
      foreach (var n in Nodes) {
        if (n.Level < 0) {
          noLevel++;
        }
      }

      // Example: a tree with 4 nodes, 3 pipes and 1 source, all leveled, gives 3-4+1=0. One extra
      // pipe closing a loop gives 1.
      Complexity = Pipes.Count - Nodes.Count
                 + Sources.Count - noLevelPipes + noLevel;
    }

    //============ ДРАФТ GGA ==================
    public void BalanceDebits(Action<int> setProgress = null) {
      Iterations = 0;
      directionsChanged = false;
      //подсчёт полного расхода
      fullDebit = 0;
      foreach (var n in Nodes) {
        if (n.Qself > 0) {
          fullDebit += n.Qself;
        }
      }
      foreach (var p in Pipes) {
        if (p.Qself > 0) {
          fullDebit += p.Qself;
        }
      }
      Log += "FullDebit = "+fullDebit*3600+"\n";

      //ТОЛЬКО ДЛЯ ДЕРЕВА
      if (Complexity <= 0) {
        CalcPressures();
        Balanced = true;
        if(setProgress != null) {
          setProgress(BalanceMaxIterations);
        }
        return;
      }

      //ОБЩИЙ РАСЧЁТ
      CalcPressures(true);    //расчитываем в первый раз давления и потери давления
      CalcRs();              //расчитываем rv
      CalcErrs();              //находим узлы невязки
      Iterations = 1;
      // This loop has no early exit and always runs BalanceMaxIterations passes. The MaxErr logged
      // in a pass is the value from the previous pass, because CalcMaxErr runs after the log call.
      while (Iterations <= BalanceMaxIterations) {
        MakeMatrixGGA(true);    //формируем матрицу системы
        SolveMatrix();
        ApplySolveGGA();
        CalcPressures(true);
        CorrectDirections();
        if (setProgress != null) {
          setProgress(Iterations);
        }
        App.Log.AddLn("  iter " + Iterations + ": maxErr=" + MaxErr);

        CalcRs();
        CalcErrs();
        CalcMaxErr();
        Iterations++;
      }

      CalcPressures();
      // Balanced is false only when the last error is infinite. It does not depend on
      // BalanceAccuracy.
      Balanced = MaxErr < Double.PositiveInfinity;


    } //BalanceDebits


    //матрица системы для GGA
    //n = varQ + CoreNodes
    //   n0  n2   n5   n3    p1 p2  p3  p4 p5 p6  (индексы)
    //q = [q0  q2   c    q3 | 0  0   0   0  0  0 ]
    // 0  [-1  1   0     0 | rv1 0   0   0  0  0 ]
    // 0  [ 0  0  -1     1 |  0  rv2 0   0  0  0 ]
    // 0  [ 0  0   1     2 |  0  0  rv3  0  0  0 ]
    // 0  [ 1  0   0     0 |  -1 0   0   0  0  0 ]
    // 0  [ 0  0   0    -1 |  0  -1  1  -1 0   1 ]
    // 0  [ 0  1  -1     0 |  0  0   0   0  -1  1 ]
    // 0  [ 0  0   1    -1 |  0  0   0   0  c   0 ]
    public void MakeMatrixGGA(bool fast=false) {
      // Unknowns are nq node pressures followed by np core pipe flows. Rows 0..nq-1 are node
      // equations and rows nq.. are pipe equations.
      int nq = CoreNodes.Count;
      int np = CorePipes.Count;
      matrix = new double[nq + np, nq + np];
      vector = new double[nq + np];

      //q-уравнения
      for (int i=0; i<CoreNodes.Count; i++) {
        var n = CoreNodes[i];
        // A source row fixes that node's pressure unknown to its Pout.
        if (Sources.Contains(n)) {
          matrix[i, i] = 1;
          vector[i] = n.Pout;
        } else {
          // Continuity: core inflows minus core outflows equal the node's own demand plus the
          // current flows of attached non-core pipes.
          vector[i] = n.Qself;
          foreach (var p in n.Pipes) {
            if (p.NetOut == Id) {
              if (p.index_CorePipes >= 0) {
                matrix[i, nq + p.index_CorePipes] = (p.End == n) ? 1 : -1;
              } else {
                vector[i] += p.Q;
              }
            }
          }
        }
      }

      //p-уравнения
      for (int i=0; i<CorePipes.Count; i++) {
        var p = CorePipes[i];
        // A pipe ending at a source is forced to zero flow.
        if (Sources.Contains(p.End)) {
          matrix[nq + i, nq + i] = 1;
          vector[nq + i] = 0;
        } else {
          // Linearised loss: P_end - P_start + r*q = -rf. Example: r 2, start 100, end 90 gives q
          // = 5.
          matrix[nq + i, p.Start.index_CoreNodes] = -1;
          matrix[nq + i, p.End.index_CoreNodes] = 1;
          matrix[nq + i, nq + i] = fast ? p.rv : p.r;
          vector[nq + i] = fast ? -p.rf : 0.0;
        }
      }
    }

    //выдёргиваем из решения q и распределяем их
    public void ApplySolveGGA() {
      //сброс расходов
      foreach (var n in Nodes) {
        n.Q = 0 + n.Qself;
      }

      // The flows sit after the CoreNodes.Count pressure entries in solve. Each flow is capped at
      // fullDebit.
      for (int i=CoreNodes.Count; i<solve.Length; i++) {
        int j = i - CoreNodes.Count;

        var q = Math.Abs(solve[i]);
        if (q > fullDebit) {
          q = fullDebit;
        }
        // A reversed flow would run into a source here, so it is set to zero, although the pipe is
        // still flipped below.
        if (solve[i] < 0 && Sources.Contains(CorePipes[j].Start)) {
          q = 0;
        }
        CorePipes[j].Q = q;
        // A negative solution means flow against the pipe's direction. The pipe is flipped and
        // keeps the magnitude, so -3 on A to B becomes 3 on B to A.
        if (solve[i] < 0) {
          CorePipes[j].ChangeDirection();
          directionsChanged = true;
        }
      }

      // Node Q becomes Qself plus every outgoing pipe flow. Non-core pipes keep the flows they
      // already had.
      foreach (var p in Pipes) {
        p.Start.Q += p.Q;
      }
    }



    //============ ФОРТРАНО-ДРАФТ ==============


    //балансировка сети
    public void BalanceDebits_old(Action<int> setProgress = null) {
      Iterations = 0;
      directionsChanged = false;

      //подсчёт полного расхода
      fullDebit = 0;
      foreach (var n in Nodes) {
        if (n.Qself > 0) {
          fullDebit += n.Qself;
        }
      }
      foreach (var p in Pipes) {
        if (p.Qself > 0) {
          fullDebit += p.Qself;
        }
      }
      Log += "FullDebit = "+fullDebit*3600+"\n";

      //ТОЛЬКО ДЛЯ ДЕРЕВА
      if (Complexity <= 0) {
        CalcPressures();
        Balanced = true;
        if(setProgress != null) {
          setProgress(BalanceMaxIterations);
        }
        return;
      }

      //ОБЩИЙ РАСЧЁТ
      CalcPressures(true);    //расчитываем в первый раз давления и потери давления
      CalcRs();              //расчитываем rv
      CalcErrs();              //находим узлы невязки
      MaxErr = Double.PositiveInfinity;
      int iter = 0;
      int error_cnt = 0;
      // Most passes use the secant resistances rv and rf. Every third pass (iter divisible by 3)
      // uses the plain r matrix.
      while (Iterations < BalanceMaxIterations) {
        ++Iterations;
        MakeMatrix(iter % 3 != 0);    //формируем матрицу системы
        SolveMatrix();
        if (iter % 3 != 0) {
          // A fast solution that fails the checks is replaced by a full-matrix solve, and the
          // three-pass cycle restarts.
          if (IsSolveBad()) {
            MakeMatrix();
            iter = 0;
            SolveMatrix();
          }
        }
        // Reset each pass, so the stop test sees only flips made in this pass.
        directionsChanged = false;
        ApplySolve();
        CalcPressures(true);    //расчитываем в первый раз давления и потери давления
        CorrectDirections();
        CalcRs();              //расчитываем rv
        CalcErrs();              //находим узлы невязки
        CalcMaxErr();

        bool solveInf = IsSolveHasInf();
        bool solveImpossible = IsSolveImpossible();
        // error_cnt counts consecutive passes with an infinite or NaN solution or an infinite
        // error.
        if (solveInf || MaxErr == Double.PositiveInfinity) {
          error_cnt++;
        } else {
          error_cnt = 0;
        }
        if (setProgress != null) {
          setProgress(Iterations);
        }
        App.Log.AddLn("iter "+Iterations + " result: Inf=" + solveInf + ", Impossible=" + solveImpossible + ", errCnt=" + error_cnt +
        ", make="+iter  +", maxErr=n#"+MaxErrNode?.Id+":"+MaxErr);

        // The tolerance grows from nearly zero to BalanceAccuracy. Example: with a limit of 100,
        // pass 50 gives koeff 0.125 and tolerance 0.000125.
        double koeff = Math.Pow(Iterations / (double)BalanceMaxIterations, 3);
        //критерий останова расчёта - направления не меняются и дошли до предела точности
        if ((!directionsChanged && error_cnt==0 && MaxErr < (BalanceAccuracy * koeff))
            || (!directionsChanged && (error_cnt>=50 || solveImpossible))) {
          break;
        }

        //счётчик для матрицы быстрого расчёта
        iter++;
      }

      CalcPressures();
      CorrectDirections();
      Balanced = MaxErr < Double.PositiveInfinity;
    }

    //расчёт давлений и потерь напора
    public void CalcPressures(bool coreOnly=false) {
      // With no pipes, or with non-positive density or viscosity, existing pressures are left as
      // they are.
      if (Pipes.Count==0) {
        return;
      }
      if (Density<=0 || Viscosity<=0) {
        return;
      }

      inputsLeft.Clear();
      inputPressures.Clear();
      foreach (var n in Nodes) {
        inputsLeft.Add(n, 0);
        inputPressures.Add(n, new List<double>());
        // Non-source nodes restart at Pvacuum, except that nodes of a source type keep their Pout.
        // Sources keep their pressures and seed the propagation.
        if (!Sources.Contains(n)) {
          foreach (var p in n.Pipes) {
            if (p.NetOut == Id && p.End == n) {
              // Counts inflowing pipes, so a node is expanded only after all of them have
              // delivered a pressure.
              inputsLeft[n]++;
            }
          }
          n.Pin = Calc.Pvacuum;
          if (!CalcNode.SourceTypes.Contains(n.Type)) {
            n.Pout = Calc.Pvacuum;
          }
        }
      }

      foreach (var src in Sources) {
        RCalcPressures(src, coreOnly);
      }

    } //CalcPressures

    protected void RCalcPressures(CalcNode start, bool coreOnly=false) {
      foreach (var p in start.Pipes) {
        if (p.Start == start && p.NetOut == Id) {
          if (!coreOnly  || p.index_CorePipes>=0) {
            // Losses are computed only while the start pressure is above Pvacuum. Otherwise both
            // are zero.
            if (start.Pout > Calc.Pvacuum) {
              p.PlossL = Calc.PressureLossL(start.Pout, p.L, p.D, p.Q, Density, Viscosity, p.n, Eq_Lambda);
              double avgP = Calc.AvgPressure(start.Pout, start.Pout - p.PlossL, Density);
              p.PlossH = Calc.PressureLossH(start.Z, p.End.Z, Density, avgP, Eq_Air);
            } else {
              p.PlossL = 0;
              p.PlossH = 0;
            }
            p.V = Calc.Speed(p.Q, p.D, start.Pout - p.PlossL - p.PlossH, Density);

            if (!Sources.Contains(p.End)) {
              // The inlet pressure through this pipe is clamped to Pvacuum from below.
              double pin2 = start.Pout - p.Ploss;
              if (pin2 < Calc.Pvacuum) {
                pin2 = Calc.Pvacuum;
              }
              inputsLeft[p.End]--;
              inputPressures[p.End].Add(pin2);
              // When the last inflow arrives, Pin is the mean of the inflow pressures, for example
              // 2000 and 1980 give 1990. Only splitters derive Pout from Pin. The node is then
              // expanded, so each node is expanded at most once per pass.
              if (inputsLeft[p.End] <= 0) {
                p.End.Pin = inputPressures[p.End].Average();

                if (p.End.Type==(int)Node.NodeType.splitter) {
                  p.End.Pout = p.End.Pin - p.End.Ploss;
                } 

                if (p.End.Pout < Calc.Pvacuum) {
                  p.End.Pout = Calc.Pvacuum;
                }

                RCalcPressures(p.End, coreOnly);
              }
            }
          }
        }
      }
    }

    //исправляем направления участков если давление на скважине выше чем нужно
    public void CorrectDirections() {
      foreach (var n in Sources) {
        foreach (var p in n.Pipes) {
          // A pipe into a source whose upstream pressure is below the source's Pout cannot feed
          // it. It is flipped and its flow zeroed.
          if (p.NetOut == Id && p.End == n && p.Start.Pout < n.Pout) {
            p.ChangeDirection();
            p.Q = 0;
            directionsChanged = true;
          }
        }
      }
    }

    //расчёт приведенных сопротивлений
    public void CalcRs() {
      for (int i=0; i<CorePipes.Count; i++) {
        var p = CorePipes[i];
        double pin = p.Start.Pout - p.PlossL;

        // Resistances are updated only when the flow changed, or during the first iteration.
        if (p.Q != p.prevQ || Iterations <= 1) {
          if (p.Q>0 && p.Q<=fullDebit && p.Start.Pout>Calc.Pvacuum && p.PlossL > 0) {
            // r is the chord slope of the friction loss, PlossL / Q. It is used only when Q is
            // positive, within fullDebit and has a real loss.
            p.r = p.PlossL / p.Q;
          } else {
            double P0 = p.Start.Pout > Calc.Pvacuum ? p.Start.Pout : 0;
            double Q = Math.Abs(p.prevQ);
            if (Q <= 0 || Q > fullDebit) {
              // The fallback flow 5*pi*D^2/20 equals pi*D^2/4, the pipe cross-section area times
              // one.
              Q = 5 * Math.PI * Math.Pow(p.D, 2) / 20;
            }
            p.r = Calc.PressureLossL(P0, p.L, p.D, Q, Density, Viscosity, p.n, Eq_Lambda)/Q;
          }

          if (p.prevStart != null && p.prevStart==p.Start && p.prevQ != p.Q && 
              p.Q>0 && p.Start.Pout>Calc.Pvacuum && p.prevP != p.Start.Pout-p.PlossL) {
            // rv is the secant slope of the pressure after friction against flow between this and
            // the previous update. rf is the intercept that makes rv*Q + rf = PlossL. Example:
            // prevQ 2, prevP 1000, Q 3, pin 990 gives rv 10. PlossL 25 then gives rf -5.
            p.rv = (p.prevP - pin) / (p.Q - p.prevQ);
            p.rf = p.PlossL - p.rv * p.Q;
          } else {
            p.rv = p.r;
            p.rf = 0;
          }

          // A non-positive slope or positive intercept falls back to rv = r and rf = 0. For
          // example, PlossL 40 above would give rf 10 and be rejected.
          if (p.rv<=0 || p.rf>0) {
            p.rv = p.r;
            p.rf = 0;
          }

          // This snapshot is what the next secant compares against. It is taken only when the
          // update ran.
          p.prevQ = p.Q;
          p.prevP = pin;
          p.prevStart = p.Start;
        }
      }
    }

    //расчитываем невязку во всех вершинах
    //если к вершине сходится только 1 участок - то невязка ноль
    //если нет потока - то невязка тоже ноль
    public void CalcErrs() {
      errs.Clear();
      double minP, maxP, errP;
      int cnt;
      foreach (var n in CoreNodes) {
        if (!Sources.Contains(n)) {
          minP = -1;
          maxP = -1;
          cnt = 0;
          foreach (var p in n.Pipes) {
            if (p.End == n && p.NetOut == Id) {
              // The pressure arriving at n through each inflow. Error = (max - min) / min, so 1010
              // and 1000 give 0.01.
              errP = Calc.toAbs(p.Start.Pout - p.Ploss);
              if (errP < minP || minP < 0) {
                minP = errP;
              }
              if (errP > maxP || maxP < 0) {
                maxP = errP;
              }
              cnt++;
            }
          }
          if (cnt > 1) {
            // A pressure that is not positive makes the error infinite.
            double err = (minP > 0 && maxP > 0) ? (maxP - minP) / minP : Double.PositiveInfinity;
            errs.Add(n, err);
          }
        }
      }
    }

    //поиск узла с макс. невязкой
    public void CalcMaxErr() {
      // With no error nodes, MaxErr is 0 and MaxErrNode is null. On ties the first node found is
      // kept.
      MaxErr = 0;
      MaxErrNode = null;
      foreach (var p in errs) {
        if (p.Value > MaxErr) {
          MaxErr = p.Value;
          MaxErrNode = p.Key;
        }
      }
    }


    //формируем матрицу системы
    public void MakeMatrix(bool fast=false) {
      if (!fast) {
        Log += "Iter " + Iterations+" MakeMatrix fast="+fast+"\n";
      }

      //размерность матрицы
      matrix = new double[CorePipes.Count, CorePipes.Count];
      vector = new double[CorePipes.Count];

      //строки вершин афинарного дерева: Gx + Rh = +-Q
      foreach (var p in CorePipes) {
        if (Sources.Contains(p.End)) {
          matrix[p.index_CorePipes, p.index_CorePipes] = 1;
          vector[p.index_CorePipes] = 0;
        } else {
          // A row whose pipe ends at a fusion node is left for the loop equations below. Otherwise
          // it is continuity at p.End: +1 for p, -1 for the other core pipes, and non-core pipe
          // flows on the right side.
          if (IsFusion(p.End)) {
            continue;
          } else {
            vector[p.index_CorePipes] = 0;
            foreach (var p2 in p.End.Pipes) {
              if (p2.NetOut == Id) {
                if (p2.index_CorePipes >= 0) {
                  matrix[p.index_CorePipes, p2.index_CorePipes] = (p2.index_CorePipes == p.index_CorePipes) ?  1 : -1;
                } else {
                  vector[p.index_CorePipes] += p2.Q;
                }
              }
            }
          }
        }
      }

      //строки узлов с невязкой: -GsRsq + Uhu + .. = Qs
      foreach (var err in errs) {
        var n = err.Key;

        //находим вершину начала самой "левой" ветви
        var chains = Chains2Node(n);
        // The chains are reversed, so Last() is the pipe entering n. The first chain's row carries
        // continuity at n.
        int cIndex = chains.First().Key;
        CalcPipe p0 = chains[cIndex].Last();

        //выставляем расходы в узле невязки - если это конец ветки
        foreach (var p in n.Pipes) {
          if (p.NetOut == Id) {
            if (p.index_CorePipes >= 0) {
              matrix[p0.index_CorePipes, p.index_CorePipes] = p.End == n ? 1 : -1;
            } else {
              vector[p0.index_CorePipes] += p.Q;
            }
          }
        }
        // A node's own Q is added only for non-splitter end nodes.
        if (n.Type!=(int)Node.NodeType.splitter && Ends.Contains(n)) {
          vector[p0.index_CorePipes] += n.Q;
        }

        //выставляем ветви для узла невязки
        foreach (var ch in chains) {
          if (ch.Key != cIndex) {
            var p = ch.Value.Last();
            double sum = 0;
            foreach (var rib2 in ch.Value) {
              matrix[p.index_CorePipes, rib2.index_CorePipes] += (fast ? rib2.rv : rib2.r);
              sum -= fast ? rib2.rf : 0;
            }
            foreach (var rib2 in chains[cIndex]) {
              matrix[p.index_CorePipes, rib2.index_CorePipes] -= (fast ? rib2.rv : rib2.r);
              sum += fast ? rib2.rf : 0;
            }
            vector[p.index_CorePipes] = sum;

            //повышение напоров - равс. изменения расходов
            vector[p.index_CorePipes] += -chains[cIndex].First().Start.Pout + ch.Value.First().Start.Pout;

            //влияние гравитации 
            vector[p.index_CorePipes] += Calc.PressureLossH(chains[cIndex].First().Start.Z, 0, Density,
                                          chains[cIndex].First().Start.Pout, Eq_Air);
            vector[p.index_CorePipes] -= Calc.PressureLossH(ch.Value.First().Start.Z, 0, Density,
                                          ch.Value.First().Start.Pout, Eq_Air);
          }
        }

      }
    }
    //смотрим и решаем: ветка сливающаяся сколько-то раз
    //с какой-либо вершины с невязкой?
    public bool IsFusion(CalcNode n) {
      int subs = 0;
      foreach (var p in n.Pipes) {
        if (p.NetOut == Id && p.End == n) {
          subs++;
        }
      }
      return subs >= 2;
    }

    //поиск цепочек собирающихся в указанную вершину
    public Dictionary<int, List<CalcPipe>> Chains2Node(CalcNode node, List<CalcNode> starts=null) {
      // Each pipe flowing into node starts a chain. Every round extends each chain one pipe upward
      // through the first inflowing pipe of its top node. Chains stop at sources, at nodes in
      // starts, or where no inflow exists. Taking the first inflow keeps each chain a single path.
      if (starts == null) {
        starts = new List<CalcNode>();
      }

      var nodeChains = new Dictionary<int, List<CalcNode>>();
      var chains = new Dictionary<int, List<CalcPipe>>();
      int i = 0;
      
      foreach (var p in node.Pipes) {
        if (p.NetOut == Id && p.End == node) {
          chains.Add(i, new List<CalcPipe>() { p });
          nodeChains.Add(i, new List<CalcNode>() { node, p.Start });
          i++;
        }
      }

      // Bounded by the core pipe count. The loop ends early once no chain grows.
      for (int nn = 0; nn < CorePipes.Count; nn++) {
        bool extended = false;
        foreach (var ch in nodeChains) {
          //ребра отображают вершину
          var n = ch.Value.Last();

          //не доходим до источников и узлов с невязкой
          if (!Sources.Contains(n) && !starts.Contains(n)) {
            foreach (var rib in n.Pipes) {
              if (rib.NetOut == Id && rib.End == n) {
                chains[ch.Key].Add(rib);
                nodeChains[ch.Key].Add(rib.Start);
                extended = true;
                break;
              }
            }
          }

        }
        if (!extended) {
          break;
        }
      }

      //ветви надо развернуть - потому что заполняли с конца
      foreach (var ch in nodeChains) {
        // The chains are reversed so that each runs from its upstream start to node.
        nodeChains[ch.Key].Reverse();
        chains[ch.Key].Reverse();
      }

      return chains;
    }

    //решение матрицы - нашли расходы
    public void SolveMatrix() {

      var matrix1 = Matrix<double>.Build.DenseOfArray(matrix);
      var vector1 = Vector<double>.Build.Dense(vector);
      // MathNet solves the square dense system directly. Later steps read the result through the
      // solve field.
      var result = matrix1.Solve(vector1);

      solve = new double[result.Count];
      for (int i=0; i<result.Count; i++) {
        solve[i] = result[i];
      }
    }

    //проверяем - не невозможный ли это расчет (2 "развилки" в цепи)
    public bool IsSolveImpossible() {
      bool result = false;

      // Stop nodes are core sources and error nodes. Chains traced from an error node end there.
      var stopNodes = new List<CalcNode>();
      foreach (var n in CoreNodes) {
        if (errs.ContainsKey(n) || Sources.Contains(n)) {
          stopNodes.Add(n);
        }
      }

      foreach (var n in CoreNodes) {
        // Only error nodes with an error that is not finite are checked.
        if (stopNodes.Contains(n) && !Sources.Contains(n) && !(errs[n] < Double.PositiveInfinity)) {
          var chains = Chains2Node(n, stopNodes);
          int cnt = 0;
          foreach (var ch in chains) {
            var p = ch.Value.First();
            // A chain counts when it starts at a source or at an error node with a finite error,
            // and n's inlet pressure is Pvacuum. If every chain counts, the case is reported as
            // impossible.
            if (Sources.Contains(p.Start) || errs.ContainsKey(p.Start)) {
              //не исходные вершины - а с невязкой
              if (!Sources.Contains(p.Start) && errs[p.Start] == Double.PositiveInfinity) {
              } else {
                if (ch.Value.Last().End.Pin == Calc.Pvacuum) {
                  cnt++;
                }
              }
            }
          }

          if (cnt >= chains.Count) {
            result = true;
            break;
          }
        }
      }

      return result;
    }


    //проверка решения матрицы расходов - чтобы проверить есть ли бесконечность в результатах
    public bool IsSolveHasInf() {
      for (int i = 0; i < solve.Length; i++) {
        if (Double.IsInfinity(solve[i]) || Double.IsNaN(solve[i])) {
          return true;
        }
      }
      return false;
    }



    //flood-for проверка на ранних этапах расчётов - все ли расчёты верны - 
    //собираем инфу о входящих расходов - если не сходится - то значит расчёт неверный
    public bool IsSolveBad() {
      inputs.Clear();
      newEnds.Clear();

      //расход от уцелевшей обратки + тех. участки
      double core_outputs = 0;
      // Each core pipe adds its solved flow at its start node and subtracts it at its end node.
      // Non-core pipes add their current flow. The total must match fullDebit within 1%, for
      // example within 1 when fullDebit is 100.
      foreach (var n in CoreNodes) {
        inputs.Add(n, 0);
        foreach (var p in n.Pipes) {
          if (p.index_CorePipes <= -1) {
            core_outputs += p.Q;
          } else if (p.Start == n) {
            core_outputs += solve[p.index_CorePipes];
          } else {
            core_outputs -= solve[p.index_CorePipes];
          }
        }
      }
      if (Math.Abs(core_outputs - fullDebit) > fullDebit * 0.01) {
        App.Log.AddLn("  --  solve is bad: fullCoreQout = " + (core_outputs * 3600));
        return true;
      }

      for (int i = 0; i < CorePipes.Count; i++) {
        // Any solved flow above fullDebit by more than a relative 1e-5 rejects the solution.
        if (Math.Abs(solve[i]) > fullDebit * (1 + 0.00001)) {
          return true;
        }

        // The node that receives the flow under the solved sign gets its inflow count raised.
        // Nodes that receive flow only because of a reversal are recorded.
        var end = (solve[i] >= 0) ? CorePipes[i].End : CorePipes[i].Start;
        inputs[end]++;
        if (solve[i] < 0 && !newEnds.ContainsKey(end)) {
          newEnds.Add(end, true);
        }
      }

      foreach (var p in inputs) {
        // A splitter core node with no inflow under the solved directions rejects the solution.
        if (p.Value == 0 && p.Key.Type==(int)Node.NodeType.splitter) {
          return true;
        }
      }

      if (newEnds.Count>0) {
        App.Log.AddLn("  --  IsSolveBad дошёл до прохода по графу (iter."+Iterations+")");

        foreach (var p in newEnds) {
          var n = p.Key;
          // A newly fed node that was neither an end nor a source and lies on a directed cycle
          // rejects the solution.
          if (!Ends.Contains(n) && !Sources.Contains(n) &&  IsInCycle(n) >= 0) {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Walks upstream against the solved flow directions from n, one frontier per round, for at
    /// most CoreNodes.Count rounds. It returns the index of the core pipe that leads back to n, or
    /// -1. Nodes may be revisited, and the round cap bounds the search.
    /// </summary>
    protected int IsInCycle(CalcNode n) {
      bool found = false;
      int result = -1;
      List<CalcNode> next = new List<CalcNode>();
      List<CalcNode> first = new List<CalcNode>() { n };
      for (int i = 0; i < CoreNodes.Count; i++) {
        if (i > 0) {
          first.Clear();
          foreach (var n2 in next) {
            first.Add(n2);
          }
        }
        next.Clear();

        if (first.Count <= 0) {
          break;
        }

        foreach (var n2 in first) {
          CalcNode curr;
          foreach (var p in n2.Pipes) {
            if (p.index_CorePipes >= 0) {
              if (p.End == n2 && solve[p.index_CorePipes] >= 0) {
                curr = p.Start;
              } else if (p.Start == n2 && solve[p.index_CorePipes] < 0) {
                curr = p.End;
              } else {
                continue;
              }

              if (curr == n) {
                found = true;
                result = p.index_CorePipes; 
                break;
              } else {
                next.Add(curr);
              }
            }
          }
          if (found) {
            break;
          }
        }
        if (found) {
          break;
        }
      }
      return result;
    }

    public void ApplySolve() {
      //сброс расходов
      foreach (var n in Nodes) {
        n.Q = 0 + n.Qself;
      }

      // Same rules as ApplySolveGGA, except that here solve holds only flows, indexed directly by
      // core pipe.
      for (int i = 0; i < solve.Length; i++) {
        var q = Math.Abs(solve[i]);
        if (q > fullDebit) {
          q = fullDebit;
        }
        if (solve[i] < 0 && Sources.Contains(CorePipes[i].Start)) {
          q = 0;
        }
        CorePipes[i].Q = q;
        if (solve[i] < 0) {
          CorePipes[i].ChangeDirection();
          directionsChanged = true;
          App.Log.AddLn("    in apply: p#"+CorePipes[i].Id+" -> n"+CorePipes[i].End.Id+" Q="+(solve[i]*3600));
        } 
      }

      foreach (var p in Pipes) {
        p.Start.Q += p.Q;
        // Logs any pipe whose flow reached the fullDebit cap.
        if (p.Q >= fullDebit) {
          App.Log.AddLn("    p#"+p.Id+".Q = "+p.Q+" > "+fullDebit+" !!!");
        }
      }
    }
  }
}
