using System;
using UnityEngine;


/// <summary>
/// Runs the genetic search on its own thread and reports the fittest rotated vertices through the
/// callbacks, tagged with ThreadKey.
/// </summary>
public class MainGenetic
{
	private int _popSize;
	private int _nbIteration;
	private double _txMutation;
	private double _txCroisement;
	private Vector3[] _vertices;

	private static int tournamentSize = 5;

	/// <summary>
	/// Each search keeps its own callbacks, so a later search does not replace those of one
	/// already running.
	/// </summary>
	private Action<Vector3[], string> _callback_onPopulationEvolve;
	private Action<Vector3[], string> _callback_onGeneticDone;
	public string ThreadKey;

	public MainGenetic(int popSize, int nbIteration, double txMutation, double txCroisement)
	{
		_popSize = popSize;
		_nbIteration = nbIteration;
		_txMutation = txMutation;
		_txCroisement = txCroisement;

		_callback_onPopulationEvolve = null;
		_callback_onGeneticDone = null;
	}

	public void setObjectToMinimise(Vector3[] vertices) { _vertices = vertices; }

	public Vector3[] getObjectToMinimise() { return _vertices; }

	public void onPopulationEvolve(Action<Vector3[], string> callback) { _callback_onPopulationEvolve = callback; }
	public void onGeneticDone(Action<Vector3[], string> callback) { _callback_onGeneticDone = callback; }

	/* Public methods */
	// Evolve a population
	public Population evolvePopulation(Population pop, double uniformRate, double mutationRate) {
		// The new population starts empty. Every slot is filled below: slot 0 by elitism and the
		// rest by crossover.
		Population newPopulation = new Population(pop.size(), false, this);

		// Keep our best individual
		if (elitism) {
			// The best individual is carried over unchanged. Mutation starts at elitismOffset, so
			// it is never altered.
			newPopulation.saveIndividual(0, pop.getFittest());
		}


		// Crossover population
		int elitismOffset;
		if (elitism) {
			elitismOffset = 1;
		} else {
			elitismOffset = 0;
		}

		// Loop over the population size and create new individuals with
		// crossover
		for (int i = elitismOffset; i < pop.size(); i++) {
			Individual indiv1 = tournamentSelection(pop);
			Individual indiv2 = tournamentSelection(pop);
			Individual newIndiv = crossover(indiv1, indiv2, uniformRate);

			newPopulation.saveIndividual(i, newIndiv);
		}

		for (int i = elitismOffset; i < newPopulation.size(); i++) {
			mutate(newPopulation.getIndividual(i), mutationRate);
		}

		return newPopulation;
	}

	// Crossover individuals
	private Individual crossover(Individual indiv1, Individual indiv2, double uniformRate) {
		Individual newSol = new Individual();

		// A new Random is seeded from a new Guid on each call, not from the clock, so calls made
		// very close together get different sequences.
		System.Random rdm = new System.Random (Guid.NewGuid ().GetHashCode ());

		for (int i = 0; i < indiv1.size(); i++) {
			// uniformRate is the chance that each gene comes from indiv1.
			if (rdm.NextDouble() <= uniformRate) {
				newSol.setGene(i, indiv1.getGene(i));
			}
			else {
				newSol.setGene(i, indiv2.getGene(i));
			}
		}
		return newSol;
	}

	// Mutate an individual
	private Individual mutate(Individual indiv, double mutationRate) {
		System.Random rdm = new System.Random (Guid.NewGuid ().GetHashCode ());

		// Loop through genes
		for (int i = 0; i < indiv.size(); i++) {
			// A mutated gene gets a completely new random byte, not a small nudge.
			if (rdm.NextDouble() <= mutationRate) {
				byte[] tab = new byte[1];
				rdm.NextBytes (tab);
				indiv.setGene(i, tab[0]);
			}
		}
		return indiv;
	}

	// Select individuals for crossover
	private Individual tournamentSelection(Population pop) {
		System.Random rdm = new System.Random (Guid.NewGuid ().GetHashCode ());

		// Create a tournament population
		Population tournament = new Population(tournamentSize, false, this);
		// For each place in the tournament get a random individual
		for (int i = 0; i < tournamentSize; i++) { 
			// NextDouble is below 1, so the index stays within 0 to size-1.
			int randomId = (int) (rdm.NextDouble() * pop.size());
			tournament.saveIndividual(i, pop.getIndividual(randomId));
		}
		// Get the fittest
		return tournament.getFittest();
	}

	// Thread implementation
	public void launchGenetic() {
		System.Threading.Thread thread = new System.Threading.Thread(run);

		thread.Start();
	}

	/// <summary>
	/// The callbacks are invoked on this worker thread, not on Unity's main thread.
	/// </summary>
	private void run() {
		// Create an initial population
		Population myPop = new Population(_popSize, true, this);

		int generationCount = 0;
		while (generationCount < _nbIteration) {
			// ABORT CHECK
			if (MainRun._abortGenetic) { return; }
			
			generationCount++;

			myPop.getFittest().getFitness(getObjectToMinimise());
			// The progress callback must be set before launch, because it is invoked without a
			// null check.
			_callback_onPopulationEvolve(myPop.getFittest().getIndividualValues(getObjectToMinimise()), ThreadKey);

			myPop = evolvePopulation (myPop, _txCroisement, _txMutation);
		}

		_callback_onGeneticDone (myPop.getFittest ().getIndividualValues (getObjectToMinimise()), ThreadKey);
	}


	private static bool elitism = true;
}
