/*
 * Holds a fixed-size array of Individuals for one generation of the genetic search. They are
 * scored against the vertex set held by the owning MainGenetic. When initialise is true every slot
 * gets random genes; otherwise slots stay null until saveIndividual fills them.
 */
using UnityEngine;


public class Population
{
	private Individual[] individuals;
	private MainGenetic _main;

	public Population (int populationSize, bool initialise, MainGenetic main)
	{
		_main = main;
		individuals = new Individual[populationSize];

		if (initialise) {
			for (int i = 0; i < size(); i++) {
				Individual newIndividual = new Individual ();
				newIndividual.generateIndividual ();
				saveIndividual (i, newIndividual);
			}
		}
	}

	public Individual getIndividual(int index) { return individuals[index]; }

	/// <summary>
	/// The lowest fitness wins, and ties keep the earlier index. Each call re-rotates the vertices
	/// for every individual, so it costs a full pass over the population.
	/// </summary>
	public Individual getFittest() {
		Individual fittest = getIndividual(0);
		float minFitness = getIndividual(0).getFitness(_main.getObjectToMinimise());

		for (int i = 1; i < size(); i++) {
			float indivFitness = getIndividual(i).getFitness(_main.getObjectToMinimise());
			if (minFitness > indivFitness) {
				fittest = getIndividual(i);
				minFitness = indivFitness;
			}
		}
		return fittest;
	}

	public float getMoyFitness() {
		float sum = 0;
		for (int i = 0; i < individuals.Length; i++) {
			sum += getIndividual(i).getFitness(_main.getObjectToMinimise());
		}
		return sum / individuals.Length;
	}

	public int size() { return individuals.Length; }

	public void saveIndividual(int index, Individual indiv) { individuals[index] = indiv; }
}
